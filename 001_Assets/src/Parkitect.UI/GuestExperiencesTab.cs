/*
 * Shows a guest's experience log both as a list and in the world. Each experience adds a point to
 * a bezier path drawn in the guest's color, plus a tooltip object and a list entry placed at the
 * top. The path and all spawned objects are created in OnEnable and destroyed in OnDisable. While
 * the tab is enabled, new experiences arrive through the log's OnNewExperience event, and Update
 * scrolls the path texture every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Parkitect.UI
{
    public class GuestExperiencesTab : ObjectInfoTab<Guest>
    {
        [SerializeField] private Image tabIcon;
        [SerializeField] private Transform contentParent;

        private BezierPath bezierPath;
        private Vector2 pathUVOffset;
        private float pathUVOffsetProgress;
        /// <summary>
        /// Keeps its earlier value, at first the default Color, when the guest has fewer than three
        /// custom colors.
        /// </summary>
        private Color color;
        
        private List<GameObject> cleanedUpGameObjects = new List<GameObject>();
        
        public override void setObject(Guest guest)
        {
            base.setObject(guest);
            CustomColors customColors = guest.GetComponent<CustomColors>();
            if (customColors != null && customColors.getColors().Length > 2)
            {
                // The third custom color is used for both the tab icon and the path.
                color = customColors.getColors()[2];
            }

            if (tabIcon != null)
            {
                tabIcon.color = color;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            bezierPath = Instantiate(UIAssetManager.Instance.personPathDrawerGO);
            bezierPath.color = color;
            // Everything spawned for this tab goes into cleanedUpGameObjects so OnDisable can
            // destroy it.
            cleanedUpGameObjects.Add(bezierPath.gameObject);
            
            Person guest = getObject();
            foreach (Experience experience in guest.experienceLog.getExperiences())
            {
                addExperience(experience);
            }
            
            // Drawn once after all existing points are added, rather than once per point.
            bezierPath.draw();
            
            guest.experienceLog.OnNewExperience += onNewExperience;
        }

        private void onNewExperience(Experience experience)
        {
            addExperience(experience);
            bezierPath.draw();
        }

        private void addExperience(Experience experience)
        {
            bezierPath.addPoint(experience.position);

            PersonExperienceTooltip personExperienceTooltip = Instantiate(UIAssetManager.Instance.personExperienceTooltipGO);
            personExperienceTooltip.setExperience(getObject(), experience);
            cleanedUpGameObjects.Add(personExperienceTooltip.gameObject);

            PersonExperienceLogEntry logEntry = Instantiate(UIAssetManager.Instance.personExperienceLogEntryGO);
            logEntry.setPersonExerienceTooltip(personExperienceTooltip);
            logEntry.transform.SetParent(contentParent, false);
            // Newest entries go first, so the list reads from latest to oldest.
            logEntry.transform.SetAsFirstSibling();
            cleanedUpGameObjects.Add(logEntry.gameObject);
        }
        
        private void Update()
        {
            // Unscaled time keeps the path moving while game time is paused or scaled. The offset
            // drops at (sin(t)+2)/4 units per second; sin in -1..1 gives a speed between 0.25 and
            // 0.75, so the texture always scrolls the same way but pulses.
            pathUVOffsetProgress += Time.unscaledDeltaTime;
            
            //https://gamedev.stackexchange.com/questions/29618/infinite-scrolling-texture
            pathUVOffset += - new Vector2(0, Mathf.Sin(pathUVOffsetProgress) + 2) * Time.unscaledDeltaTime / 4;
            bezierPath.materialInstance.mainTextureOffset = pathUVOffset;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // The handler is removed before the objects are destroyed, so later experiences no
            // longer reach this tab's destroyed path.
            getObject().experienceLog.OnNewExperience -= onNewExperience;
            
            foreach (GameObject cleanedUpObject in cleanedUpGameObjects)
            {
                Destroy(cleanedUpObject);
            }
        }
    }
}
