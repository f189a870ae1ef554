/*
 * Lists a motion simulator's movies in a dropdown as name plus duration, marks the one currently
 * playing, and hands each later choice to setMovie. Option indexes equal indexes into the movies
 * array, with no "None" option in front.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MotionSimulatorSettingsPanel : ObjectInfoTab<Attraction>
    {
        [SerializeField]
        private Dropdown movieSelectionDropdown;

        private MotionSimulator motionSimulator;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);
            motionSimulator = attraction as MotionSimulator;

            int optionToSet = 0;
            MotionSimulator.Movie currentMovie = motionSimulator.getCurrentMovie();

            for (int i = 0; i < motionSimulator.movies.Length; i++)
            {
                movieSelectionDropdown.options.Add(new Dropdown.OptionData(I18N.GetString(motionSimulator.movies[i].name) + " (" + TextUtility.formatTimeMinutes(motionSimulator.movies[i].duration) + ")"));
                if (currentMovie == motionSimulator.movies[i])
                {
                    optionToSet = i;
                }
            }

            movieSelectionDropdown.RefreshShownValue();
            // The dropdown already rests on option 0, so only a current movie further down the
            // list needs to be selected here.
            if (optionToSet > 0)
            {
                movieSelectionDropdown.value = optionToSet;
            }
        }

        public void onMovieChanged(int optionIndex)
        {
            motionSimulator.setMovie(optionIndex);
        }
    }
}
