/*
 * Lets the player recolour a flat ride and switch its fences. setObject shows the fence setting,
 * then looks for a CustomColors component. Without that component the whole panel is hidden and no
 * colour subscription is made; otherwise the picker gets the current colours and sends changes
 * back to the component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class FlatRideColorsPanel : ObjectInfoTab<Attraction>
    {
        [SerializeField]
        private UIColorPickerButton rideColorPickerButton;

        [SerializeField]
        private Toggle disableFencesToggle;

        private FlatRide flatRide;
        private CustomColors customColors;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);
            flatRide = attraction as FlatRide;
            // Set before the CustomColors check, so the toggle holds the ride's value even when
            // the panel ends up hidden.
            disableFencesToggle.isOn = flatRide.disableFences;

            customColors = flatRide.GetComponent<CustomColors>();
            if (customColors == null)
            {
                gameObject.SetActive(false);
                return;
            }

            rideColorPickerButton.setColorSlots(customColors.getColors());
            rideColorPickerButton.OnColorsChanged += onRideColorsChanged;
        }

        private void onRideColorsChanged(Color[] newColors)
        {
            customColors.setColors(newColors);
        }

        public void onDisableFencesChanged(bool enabled)
        {
            flatRide.setDisableFences(enabled);
        }
    }
}
