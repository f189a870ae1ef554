/*
 * Adds a button to a terrain reward's text row that pans the camera to the reward's terrain and
 * briefly shows it as a coloured overlay. The overlay is created on demand and fades out on a
 * coroutine. Clicking again while it is still visible restarts the fade instead of making a second
 * overlay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkGoalRewardTerrain : ParkGoalRewardText
    {
        private TerrainGoalReward reward;

        [SerializeField] private TerrainCollectionVisualization visualizationGO;
        private TerrainCollectionVisualization visualization;

        private Coroutine coroutine;

        public override void setObject(IScenarioGoalReward listObject)
        {
            base.setObject(listObject);
            // The `as` cast leaves reward null when the list object is not a TerrainGoalReward.
            reward = listObject as TerrainGoalReward;
        }

        /// <summary>
        /// The overlay is instantiated without a parent, so it would outlive this row unless it is
        /// destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            if (visualization != null)
            {
                Destroy(visualization.gameObject);
            }
        }

        /// <summary>
        /// Waits three seconds, then fades the alpha to zero. t rises by 1.5 per second, so the
        /// fade takes about 0.67 seconds. The overlay is destroyed at the end, and the field is
        /// cleared so the next click builds a new one.
        /// </summary>
        IEnumerator fadeVisualization()
        {
            yield return new WaitForSeconds(3);

            float startA = visualization.color.a;

            Color color = visualization.color;

            float t = 0;
            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.deltaTime * 1.5f);
                color.a = Mathf.Lerp(startA, 0, t);
                visualization.color = color;
                yield return null;
            }
            Destroy(visualization.gameObject);
            visualization = null;
        }

        public void goToTerrain()
        {
            if (visualization != null)
            {
                // The old fade is stopped before the new one starts, so two coroutines never write
                // the overlay colour at the same time.
                StopCoroutine(coroutine);
                Color color = visualization.color;
                color.a = 0.2f;
                visualization.color = color;
            }
            else
            {
                visualization = Instantiate(visualizationGO);
                visualization.setCollection(reward.terrain, reward.color);
            }

            GameController.Instance.cameraController.panTo(reward.terrain.center);

            coroutine = StartCoroutine(fadeVisualization());
        }
    }
}
