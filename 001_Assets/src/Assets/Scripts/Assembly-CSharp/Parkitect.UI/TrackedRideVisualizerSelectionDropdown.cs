/*
 * Dropdown that shows at most one stat visualization on a tracked ride at a time. setTrackedRide
 * rebuilds the options. Index 0 means none, and each later index maps to rideVisualizations[index
 * - 1] in this order: vertical G, lateral G if the ride has it, longitudinal G, airtime, velocity.
 * Choosing an entry asks the ride to enable that visualizer and destroys the one that was active
 * before. The active visualizer is also destroyed when a new ride is set or when this object is
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class TrackedRideVisualizerSelectionDropdown : MonoBehaviour {
		private Dropdown dropdown;

		private TrackedRide trackedRide;
		private TrackedRideStatVisualizer activeStatVisualizer;

		/// <summary>
		/// Rebuilt in setTrackedRide. Its order must match the dropdown options after the leading
		/// none entry.
		/// </summary>
		private List<RideVisualization> rideVisualizations;

		/// <summary>
		/// Each subclass binds one visualizer type and its translated label to the ride it was
		/// created with.
		/// </summary>
		private abstract class RideVisualization {
			protected TrackedRide trackedRide;

			public RideVisualization(TrackedRide trackedRide) {
				this.trackedRide = trackedRide;
			}

			public abstract TrackedRideStatVisualizer enableStatVisualizer();

			public abstract string getVisualizationName();
		}

		private class VerticalGRideVisualization : RideVisualization {
			public VerticalGRideVisualization(TrackedRide trackedRide) : base(trackedRide) {
			}

			public override TrackedRideStatVisualizer enableStatVisualizer() {
				return trackedRide.enableStatVisualizer<VisualizeVerticalGs>();
			}

			public override string getVisualizationName() {
				return I18N.GetString("Vertical G-Forces");
			}
		}

		private class LateralGRideVisualization : RideVisualization {
			public LateralGRideVisualization(TrackedRide trackedRide) : base(trackedRide) {
			}

			public override TrackedRideStatVisualizer enableStatVisualizer() {
				return trackedRide.enableStatVisualizer<VisualizeLateralGs>();
			}

			public override string getVisualizationName() {
				return I18N.GetString("Lateral G-Forces");
			}
		}

		private class LongitudinalGRideVisualization : RideVisualization {
			public LongitudinalGRideVisualization(TrackedRide trackedRide) : base(trackedRide) {
			}

			public override TrackedRideStatVisualizer enableStatVisualizer() {
				return trackedRide.enableStatVisualizer<VisualizeLongitudinalGs>();
			}

			public override string getVisualizationName() {
				return I18N.GetString("Longitudinal G-Forces");
			}
		}

		private class VelocityRideVisualization : RideVisualization {
			public VelocityRideVisualization(TrackedRide trackedRide) : base(trackedRide) {
			}

			public override TrackedRideStatVisualizer enableStatVisualizer() {
				return trackedRide.enableStatVisualizer<VisualizeVelocity>();
			}

			public override string getVisualizationName() {
				return I18N.GetString("Velocity");
			}
		}

		private class AirtimeRideVisualization : RideVisualization {
			public AirtimeRideVisualization(TrackedRide trackedRide) : base(trackedRide) {
			}

			public override TrackedRideStatVisualizer enableStatVisualizer() {
				return trackedRide.enableStatVisualizer<VisualizeAirtime>();
			}

			public override string getVisualizationName() {
				return I18N.GetString("Airtime");
			}
		}

		void Awake() {
			dropdown = GetComponent<Dropdown>();
		}

		void OnDestroy() {
			if (activeStatVisualizer != null) {
				Destroy(activeStatVisualizer.gameObject);
			}
		}

		public void setTrackedRide(TrackedRide trackedRide) {
			this.trackedRide = trackedRide;

			if (activeStatVisualizer != null) {
				Destroy(activeStatVisualizer.gameObject);
			}

			rideVisualizations = new List<RideVisualization>();
			rideVisualizations.Add(new VerticalGRideVisualization(trackedRide));
			// Lateral G is offered only when the ride tracks it, and including it shifts every
			// later option by one index.
			if (trackedRide.statsTrackLatG) {
				rideVisualizations.Add(new LateralGRideVisualization(trackedRide));
			}

			rideVisualizations.Add(new LongitudinalGRideVisualization(trackedRide));
			rideVisualizations.Add(new AirtimeRideVisualization(trackedRide));
			rideVisualizations.Add(new VelocityRideVisualization(trackedRide));

			dropdown.ClearOptions();
			dropdown.options.Add(new Dropdown.OptionData(I18N.GetString("No visualization enabled")));
			foreach (RideVisualization rideVisualization in rideVisualizations) {
				dropdown.options.Add(new Dropdown.OptionData(rideVisualization.getVisualizationName()));
			}

			dropdown.RefreshShownValue();
			// Resets the selection to the none entry after the options are replaced.
			dropdown.value = 0;
		}

		public void onSelectedVisualizerChanged(int index) {
			if (index > 0) {
				// For example, with lateral G present, index 2 picks rideVisualizations[1], which
				// is lateral G.
				TrackedRideStatVisualizer newStatVisualizer = rideVisualizations[index - 1].enableStatVisualizer();

				// If the ride returns no visualizer, the current one stays active.
				if (newStatVisualizer == null)
					return;

				if (activeStatVisualizer != null) {
					Destroy(activeStatVisualizer.gameObject);
				}

				activeStatVisualizer = newStatVisualizer;
			} else {
				if (activeStatVisualizer != null) {
					Destroy(activeStatVisualizer.gameObject);
				}
			}
		}
	}
}
