// Stand-in for the Unity engine (UnityEngine.EventSystems): EventSystem with selection and a host-set pointer-over-UI object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        // Host API: the UI object under the pointer (null = pointer not over UI); a start program or test sets it.
        public GameObject pointerOverGameObject;

        GameObject selected;
        public GameObject currentSelectedGameObject { get { return selected; } }

        protected override void OnEnable() { if (current == null) current = this; }
        protected override void OnDisable() { if (current == this) current = null; }

        public bool IsPointerOverGameObject() { return pointerOverGameObject != null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == this.selected) return;
            var data = new BaseEventData(this);
            if (this.selected != null)
                foreach (var h in this.selected.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
            this.selected = selected;
            if (selected != null)
                foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
        }
    }
}
