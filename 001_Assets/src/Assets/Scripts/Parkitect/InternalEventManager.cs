/*
 * Lazily created singleton component that relays setting and camera changes as events: code that
 * changes something calls the matching Raise method, and every subscriber to that event is invoked
 * with any argument passed straight through.
 */
using UnityEngine;

internal class InternalEventManager : MonoBehaviour
{
		#region Singleton Internals
		private static InternalEventManager __instance;
	
		public static InternalEventManager Instance
		{
				get
				{
						// Unity's overloaded comparison also treats a destroyed instance as null,
						// so a fresh GameObject is created if the previous one was destroyed.
						if (__instance == null)
						{
								var go = new GameObject("InternalEventManager");
								__instance = go.AddComponent<InternalEventManager>();
						}
						
						return __instance;
				}
		}
		#endregion
		
		public delegate void OnGridLinesIntensityChangedHandler();
		public event OnGridLinesIntensityChangedHandler OnGridLinesIntensityChanged;
		public void RaiseOnGridLinesIntensityChanged()
		{
		// Each Raise method checks for subscribers first, because invoking an event with none
		// attached would throw a NullReferenceException.
		if (OnGridLinesIntensityChanged != null)
				OnGridLinesIntensityChanged();
		}
		
		public delegate void OnUIScaleChangedHandler();
		public event OnUIScaleChangedHandler OnUIScaleChanged;
		public void RaiseOnUIScaleChanged()
		{
				if (OnUIScaleChanged != null)
						OnUIScaleChanged();
		}

		public delegate void OnZoomLevelChangedHandler(float zoomPercentage);
		public event OnZoomLevelChangedHandler OnZoomLevelChanged;
		/// <summary>
		/// Handlers receive the zoom percentage unchanged.
		/// </summary>
		public void RaiseOnZoomLevelChanged(float zoomPercentage)
		{
				if (OnZoomLevelChanged != null)
						OnZoomLevelChanged(zoomPercentage);
		}

		public delegate void OnCameraSnapAngledChangedHandler();
		public event OnCameraSnapAngledChangedHandler OnCameraSnapAngledChanged;
	    public void RaiseOnCameraSnapAngledChanged()
	    {
	        if (OnCameraSnapAngledChanged != null)
	            OnCameraSnapAngledChanged();
	    }

        public delegate void OnDefaultCameraControllerEnabledChangedHandler(bool enabled);
        public event OnDefaultCameraControllerEnabledChangedHandler OnDefaultCameraControllerEnabledChanged;
        /// <summary>
        /// Subscribers receive the new enabled state directly instead of having to query it.
        /// </summary>
        public void RaiseOnDefaultCameraControllerEnabledChanged(bool enabled)
        {
            if (OnDefaultCameraControllerEnabledChanged != null)
                OnDefaultCameraControllerEnabledChanged(enabled);
        }

	    public delegate void OnAutoSaveIntervalChangedHandler();
	    public event OnAutoSaveIntervalChangedHandler OnAutoSaveIntervalChanged;
	    public void RaiseOnAutoSaveIntervalChanged()
	    {
	        if (OnAutoSaveIntervalChanged != null)
	            OnAutoSaveIntervalChanged();
	    }
}
