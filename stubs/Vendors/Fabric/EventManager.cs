// Stand-in for the Fabric audio middleware (namespace Fabric): no audio engine; EventManager accepts the posted
// events and keeps, per object, what was last posted to it, plus the parameters set, so a caller's effect can be read back.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
    public enum EventAction { PlaySound, StopSound, SetSwitch, SetPitch }

    public class EventManager
    {
        public class Posted
        {
            public string eventName;
            public EventAction action;
            public object parameter;
        }

        public static EventManager Instance { get; } = new EventManager();

        // events posted without an object are kept under this key
        private static readonly object noObject = new object();
        private readonly Dictionary<object, Posted> lastPosted = new Dictionary<object, Posted>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<(object, string, string), float> parameters = new Dictionary<(object, string, string), float>();
        private readonly Dictionary<string, float> globalParameters = new Dictionary<string, float>();

        public bool PostEvent(string eventName) { return PostEvent(eventName, EventAction.PlaySound, null, null); }
        public bool PostEvent(string eventName, GameObject parentGameObject) { return PostEvent(eventName, EventAction.PlaySound, null, parentGameObject); }
        public bool PostEvent(string eventName, EventAction eventAction) { return PostEvent(eventName, eventAction, null, null); }
        public bool PostEvent(string eventName, EventAction eventAction, GameObject parentGameObject) { return PostEvent(eventName, eventAction, null, parentGameObject); }

        public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject = null)
        {
            lastPosted[parentGameObject ?? noObject] = new Posted { eventName = eventName, action = eventAction, parameter = parameter };
            return true;
        }

        public Posted GetLastPosted(GameObject parentGameObject = null)
        {
            Posted posted;
            return lastPosted.TryGetValue(parentGameObject ?? noObject, out posted) ? posted : null;
        }

        public void SetParameter(string eventName, string parameterName, float value, GameObject parentGameObject)
        {
            parameters[(parentGameObject ?? noObject, eventName, parameterName)] = value;
        }

        public void SetGlobalParameter(string parameterName, float value) { globalParameters[parameterName] = value; }

        public float GetGlobalParameter(string parameterName)
        {
            float value;
            return globalParameters.TryGetValue(parameterName, out value) ? value : 0f;
        }
    }
}
