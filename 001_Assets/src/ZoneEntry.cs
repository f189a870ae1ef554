/*
 * List row for a zone that mirrors the zone's name and colour and opens its info window when
 * clicked. setZone stores the zone, fills in the UI and subscribes to the zone's change events,
 * and OnDestroy unsubscribes from them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class ZoneEntry : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] Image zoneColorImage;
        [SerializeField] Text zoneNameText;

        Zone zone;

        /// <summary>
        /// Expected to run before the object is destroyed, because OnDestroy unsubscribes from the
        /// stored zone.
        /// </summary>
        public void setZone(Zone zone)
        {
            this.zone = zone;
            updateNameUI();
            updateColorUI();
            zone.OnNameChanged += updateNameUI;
            zone.OnColorChanged += updateColorUI;
        }

        void OnDestroy()
        {
            zone.OnNameChanged -= updateNameUI;
            zone.OnColorChanged -= updateColorUI;
        }

        void updateNameUI()
        {
            zoneNameText.text = zone.Name;
        }

        void updateColorUI()
        {
            zoneColorImage.color = zone.Color;
        }

        /// <summary>
        /// A click pans the camera to the zone's centre and spawns a ZoneInfoWindow from the prefab
        /// for the zone. When a UIWindowSettings exists in the window's parents, its title is set
        /// to the zone's name.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            GameController.Instance.cameraController.panTo(zone.getCenterPoint());
            
            var zoneInfoWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ZoneInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.zoneInfoWindowGO, zone);
            
            zoneInfoWindow.setZone(zone);
            
            var window = zoneInfoWindow.GetComponentInParent<UIWindowSettings>();
            if (window != null)
            {
                window.title = this.zone.Name;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            
        }
    }
}
