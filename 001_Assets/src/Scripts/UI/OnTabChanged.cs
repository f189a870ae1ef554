/*
 * Serializable, parameterless UnityEvent, so tab-change listeners can be assigned in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Parkitect.UI
{
    [System.Serializable]
    public class OnTabChanged : UnityEvent
    {}
}
