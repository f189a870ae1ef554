/*
 * Shows a tracked ride's test statistics as rich text. It also places two-line tooltips in the
 * world at the track points of maximum velocity and, when there is at least one drop, the start of
 * the biggest drop. While enabled it listens to the ride's stats-changed event and rebuilds both
 * the text and the tooltips on each change. Tooltips are kept in a list so they can be destroyed
 * on rebuild, disable and destroy, and that teardown is skipped while the game is quitting.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TrackedRideStatsPanel : ObjectInfoTab<Attraction>
    {
        [SerializeField] private Text statsText;

        private TrackedRide trackedRide;
        /// <summary>
        /// World tooltips created by the last updateStats. They are separate objects, so this list
        /// is the only handle for destroying them.
        /// </summary>
        private List<WorldTooltip> tooltips = new List<WorldTooltip>();

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);
            this.trackedRide = attraction as TrackedRide;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Unity's bool conversion is false for a null or destroyed ride, so enabling before
            // setObject neither subscribes nor renders.
            if (trackedRide)
            {
                this.trackedRide.OnStatsChanged += this.updateStats;
                // Fills the panel at once instead of waiting for the next stats change.
                updateStats();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (GameController.Instance.isQuittingGame)
            {
                return;
            }

            this.cleanUpWorldTooltips();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (GameController.Instance.isQuittingGame)
            {
                return;
            }

            this.cleanUpWorldTooltips();

            if (trackedRide)
            {
                // Unsubscribing only when enabled matches the subscription made in OnEnable.
                this.trackedRide.OnStatsChanged -= this.updateStats;
            }
        }

        private void updateStats()
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (trackedRide.statsAreOutdated)
            {
                // The outdated warning comes first, and the old values are still listed below it.
                stringBuilder.AppendLine("<color=#ff0000ff><b>" + I18N.GetString("Outdated values. Awaiting new test results...") + "</b></color>");
            }

            stringBuilder.AppendLine(I18N.GetString("<b>Velocity (max):</b> {0}", TextUtility.formatVelocity(trackedRide.stats.maxVelocity, 2)));
            stringBuilder.AppendLine(I18N.GetString("<b>Velocity (avg):</b> {0}", TextUtility.formatVelocity(trackedRide.stats.averageVelocity, 2)));

            stringBuilder.AppendLine(I18N.GetString("<b>Vertical G (min):</b> {0}", TextUtility.formatGs(trackedRide.stats.minVertG)));
            stringBuilder.AppendLine(I18N.GetString("<b>Vertical G (max):</b> {0}", TextUtility.formatGs(trackedRide.stats.maxVertG)));

            // Lateral G lines appear only for rides that track it, matching the optional lateral
            // graph in the graphs panel.
            if (trackedRide.statsTrackLatG)
            {
                stringBuilder.AppendLine(I18N.GetString("<b>Lateral G (min):</b> {0}", TextUtility.formatGs(trackedRide.stats.minLatG)));
                stringBuilder.AppendLine(I18N.GetString("<b>Lateral G (max):</b> {0}", TextUtility.formatGs(trackedRide.stats.maxLatG)));
            }

            stringBuilder.AppendLine(I18N.GetString("<b>Longitudinal G (min):</b> {0}", TextUtility.formatGs(trackedRide.stats.minLongG)));
            stringBuilder.AppendLine(I18N.GetString("<b>Longitudinal G (max):</b> {0}", TextUtility.formatGs(trackedRide.stats.maxLongG)));
            stringBuilder.AppendLine(I18N.GetString("<b>Drops:</b> {0}", trackedRide.stats.drops));
            stringBuilder.AppendLine(I18N.GetString("<b>Biggest Drop:</b> {0}", TextUtility.formatDistance(trackedRide.stats.biggestDrop)));
            stringBuilder.AppendLine(I18N.GetString("<b>Inversions:</b> {0}", trackedRide.stats.inversions));
            stringBuilder.AppendLine(I18N.GetString("<b>Head Choppers:</b> {0}", trackedRide.stats.headChoppers));
            stringBuilder.AppendLine(I18N.GetString("<b>Air Time:</b> {0}", trackedRide.stats.airTime.ToString("F2") + " s"));
            stringBuilder.AppendLine(I18N.GetString("<b>Length:</b> {0}", TextUtility.formatDistance(trackedRide.stats.rideLengthDistance)));
            stringBuilder.AppendLine(I18N.GetString("<b>Length (underground):</b> {0}", TextUtility.formatDistance(trackedRide.stats.rideLengthDistanceUnderground)));

            statsText.text = stringBuilder.ToString();

            // Old tooltips are removed before new ones are placed, so repeated updates do not
            // stack markers.
            cleanUpWorldTooltips();
            // The stat's track parameter gives a point and a normal on the track, and the mesh
            // generator turns these into the marker position.
            addWorldTooltip(trackedRide.meshGenerator.getTrackPivot(trackedRide.Track.getPoint(trackedRide.stats.maxVelocityT, 0), trackedRide.Track.getNormalPoint(trackedRide.stats.maxVelocityT)), I18N.GetString("Maximum Velocity"), TextUtility.formatVelocity(trackedRide.stats.maxVelocity, 2));


            // The biggest-drop marker is placed only when at least one drop was counted.
            if (trackedRide.stats.drops > 0)
            {
                addWorldTooltip(trackedRide.meshGenerator.getTrackPivot(trackedRide.Track.getPoint(trackedRide.stats.biggestDropStartT, 0), trackedRide.Track.getNormalPoint(trackedRide.stats.biggestDropStartT)), I18N.GetString("Biggest Drop"), TextUtility.formatDistance(trackedRide.stats.biggestDrop));
            }
        }

        private void cleanUpWorldTooltips()
        {
            foreach (WorldTooltip tooltip in this.tooltips)
            {
                Destroy(tooltip.gameObject);
            }

            this.tooltips.Clear();
        }

        private void addWorldTooltip(Vector3 position, string primaryText, string secondaryText)
        {
            TwoLineWorldTooltip worldTooltip = Instantiate<TwoLineWorldTooltip>(ScriptableSingleton<UIAssetManager>.Instance.twoLineWorldTooltipGO);
            worldTooltip.setData(position, primaryText);

            // An empty secondary text hides that line, which leaves a one-line tooltip.
            if (secondaryText.Length > 0)
            {
                worldTooltip.secondaryTooltipText.text = secondaryText;
            }
            else
            {
                worldTooltip.secondaryTooltipText.gameObject.SetActive(false);
            }

            worldTooltip.showInstantly();
            // Registered so cleanUpWorldTooltips can destroy it later.
            this.tooltips.Add(worldTooltip);
        }
    }
}
