/*
 * Drives a simulator ride whose cabin follows the pitch and roll curves of the selected movie. The
 * movie is taken from the stored index at each start, movieTime advances on each tick while the
 * station is active, and the cabin turns toward the curve's rotation at a capped rate. After the
 * movie's duration the cabin turns back to rest, and guests may leave only once it is nearly
 * level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// A simulator ride: guests watch the chosen movie while the cabin pitches and rolls along with it; when the movie is
// over the cabin levels out again and the guests get off.
public class MotionSimulator : FlatRide
{
    // A movie shown in the simulator: how long it runs and how the cabin pitches and rolls (degrees over seconds).
    [Serializable]
    public class Movie
    {
        public string name;
        /// <summary>
        /// In seconds; it ends the curve playback and sets approximateRideDuration.
        /// </summary>
        public int duration = 60;
        public AnimationCurve pitch = new AnimationCurve();
        public AnimationCurve roll = new AnimationCurve();
    }

    /// <summary>
    /// Degrees per second that the cabin may turn toward its target.
    /// </summary>
    const float cabinTiltSpeed = 30f;

    public Transform cabin;
    public Movie[] movies;

    [Serialized]
    private int selectedMovieIndex;
    [Serialized]
    private float movieTime;

    private Movie currentMovie;
    /// <summary>
    /// Captured in Awake; the pitch and roll are applied on top of this rotation.
    /// </summary>
    private Quaternion cabinRestRotation;

    protected override void Awake()
    {
        base.Awake();
        cabinRestRotation = cabin.localRotation;
        currentMovie = getCurrentMovie();
        // Set from the movie already in Awake, so a duration estimate exists before the first
        // start.
        approximateRideDuration = currentMovie.duration;
    }

    public override void onStartRide()
    {
        base.onStartRide();
        movieTime = 0;
        // setMovie only stores the index; the choice takes effect here, at the next start.
        currentMovie = getCurrentMovie();
        approximateRideDuration = currentMovie.duration;
        triggerRunloopSound();
    }

    public override void tick(StationController stationController)
    {
        // A null controller lets the cabin move regardless of station state.
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        movieTime += Time.deltaTime;

        Quaternion targetRotation = cabinRestRotation;
        if (movieTime < currentMovie.duration)
        {
            targetRotation = cabinRestRotation * Quaternion.Euler(currentMovie.pitch.Evaluate(movieTime), 0, currentMovie.roll.Evaluate(movieTime));
        }
        // Example: at 30°/s with a 0.02 s frame, the cabin turns at most 0.6° per frame, so
        // settling from a 15° tilt takes about 0.5 s.
        cabin.localRotation = Quaternion.RotateTowards(cabin.localRotation, targetRotation, cabinTiltSpeed * Time.deltaTime);
    }

    public override bool shouldLetGuestsOut()
    {
        // The 0.1° tolerance waits for RotateTowards to bring the cabin back to rest after the
        // movie has ended.
        bool shouldAllowPeopleToLeave = movieTime >= currentMovie.duration && Quaternion.Angle(cabin.localRotation, cabinRestRotation) < 0.1f;
        if (shouldAllowPeopleToLeave)
            triggerDecelerateSound();
        return shouldAllowPeopleToLeave;
    }

    public Movie getCurrentMovie()
    {
        // An out-of-range index falls back to the first movie; at least one movie must be
        // assigned.
        if (selectedMovieIndex < 0 || selectedMovieIndex >= movies.Length)
        {
            return movies[0];
        }
        return movies[selectedMovieIndex];
    }

    public void setMovie(int movieIndex)
    {
        selectedMovieIndex = movieIndex;
    }

    public override List<RectTransform> getSettingsUIPanels()
    {
        List<RectTransform> panels = base.getSettingsUIPanels();
        panels.Add(Instantiate(ScriptableSingleton<UIAssetManager>.Instance.motionSimulatorSettingsPanelGO));
        return panels;
    }
}
