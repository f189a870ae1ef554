/*
 * Fills a dropdown with a Cinema4D attraction's movies, each labelled with its name and duration,
 * selects the current movie, and passes later choices to setMovie. Dropdown options map one to one
 * onto the movies array, with no "None" entry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class Cinema4DSettingsPanel : ObjectInfoTab<Attraction>
    {
        [SerializeField]
        private Dropdown movieSelectionDropdown;

        private Cinema4D cinema4D;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);
            cinema4D = attraction as Cinema4D;

            int optionToSet = 0;
            Cinema4D.Movie currentMovie = cinema4D.getCurrentMovie();

            for (int i = 0; i < cinema4D.movies.Length; i++)
            {
                movieSelectionDropdown.options.Add(new Dropdown.OptionData(I18N.GetString(cinema4D.movies[i].name) +
                                                                           " (" + TextUtility.formatTimeMinutes(cinema4D.movies[i].duration) + ")"));
                if (currentMovie == cinema4D.movies[i])
                {
                    optionToSet = i;
                }
            }

            movieSelectionDropdown.RefreshShownValue();
            // Option 0 is already the dropdown's default value, so only a later movie needs an
            // explicit selection.
            if (optionToSet > 0)
            {
                movieSelectionDropdown.value = optionToSet;
            }
        }

        public void onMovieChanged(int optionIndex)
        {
            cinema4D.setMovie(optionIndex);
        }
    }
}
