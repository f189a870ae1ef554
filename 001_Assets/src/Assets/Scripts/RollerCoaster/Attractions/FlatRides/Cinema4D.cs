/*
 * Runs a simulated cinema ride. The selected Movie sets how long guests stay, scales the
 * excitement, intensity and nausea ratings, and is shown on the ride's scrolling signs. While the
 * station is active and the ride is not broken, tick advances the movie clock and lowers each
 * guest's hunger and thirst. Guests may leave once the clock reaches the movie's duration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Cinema4D : FlatRide
{
    const float hungerReduced = 0.2f;
    /// <summary>
    /// Total hunger and thirst removed over one full movie, spread evenly over its duration.
    /// </summary>
    const float thirstReduced = 0.25f;

    [Serializable]
    public class Movie
    {
        public string name;
        public int duration = 60;
        [Range(0f, 1f)]
        public float excitementMultiplicator = 1f;
        [Range(0f, 1f)]
        public float intensityMultiplicator = 1f;
        [Range(0f, 1f)]
        public float nauseaMultiplicator = 1f;
    }

    public Movie[] movies;
    [Serialized]
    private int selectedMovieIndex;

    /// <summary>
    /// Cached movie for the current show, refreshed only in Awake and onStartRide. Calling setMovie
    /// during a show does not change the show's length or ratings.
    /// </summary>
    private Movie currentMovie;
    [Serialized]
    private float movieDuration;

    protected override void Awake ()
    {
        base.Awake();
        currentMovie = getCurrentMovie();
        approximateRideDuration = currentMovie.duration;
    }

    public override void Start()
    {
        base.Start();
        updateSignTexts();
    }

    public override void onStartRide ()
    {
        base.onStartRide();
        movieDuration = 0;
        currentMovie = getCurrentMovie();
        approximateRideDuration = currentMovie.duration;
        triggerRunloopSound();
    }

    public override void tick(StationController stationController) {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        if(isBroken()) {
            return;
        }

        movieDuration += Time.deltaTime;

        for(int i = 0; i < guestsOnRide.Count; i++) {
            Guest guest = guestsOnRide[i];
            // Each second this removes 1/duration of the total. A 60 s movie takes about 0.0033
            // hunger per second, which adds up to 0.2 over the whole movie, whatever its length.
            guest.Hunger -= ((1f / currentMovie.duration) * hungerReduced) * Time.deltaTime;
            guest.Thirst -= ((1f / currentMovie.duration) * thirstReduced) * Time.deltaTime;
        }
    }

    public Movie getCurrentMovie() {
        // An out-of-range index falls back to the first movie.
        if (selectedMovieIndex < 0 || selectedMovieIndex >= movies.Length) {
            return movies[0];
        }
        return movies[selectedMovieIndex];
    }

    public void setMovie(int movieIndex) {
        selectedMovieIndex = movieIndex;
        updateSignTexts();
    }

    public override List<RectTransform> getSettingsUIPanels() {
        List<RectTransform> panels = base.getSettingsUIPanels();
        panels.Add(UnityEngine.GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.cinema4DSettingsPanelGO));
        return panels;
    }

    private void updateSignTexts() {
        foreach (ScrollingSignText text in GetComponentsInChildren<ScrollingSignText>()) {
            text.setText(getCurrentMovie().name);
        }
    }

    public override bool shouldLetGuestsOut() {
        // The decelerate sound is posted every time this returns true.
        bool shouldAllowPeopleToLeave = movieDuration >= currentMovie.duration;
        if(shouldAllowPeopleToLeave)
            triggerDecelerateSound();
        return shouldAllowPeopleToLeave;
    }
    
    public override float getExcitementRating() {
        float rating = base.getExcitementRating();
        if (currentMovie != null) {
            // The inspector limits multipliers to 0–1, so with such values a movie can only keep
            // or lower the base ratings.
            rating *= currentMovie.excitementMultiplicator;
        }
        return rating;
    }

    public override float getIntensityRating() {
        float rating = base.getIntensityRating();
        if (currentMovie != null) {
            rating *= currentMovie.intensityMultiplicator;
        }
        return rating;
    }

    public override float getNauseaRating() {
        float rating = base.getNauseaRating();
        if (currentMovie != null) {
            rating *= currentMovie.nauseaMultiplicator;
        }
        return rating;
    }
}
