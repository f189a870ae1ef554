/*
 * A single thought of a person: its text, emotion, an optional object it is about, and the park
 * time when it was created. Its location is set separately after construction.
 */
using UnityEngine;

public class Thought {
    public enum Emotion {
        HAPPY,
        SAD,
        ANGRY,
        NEUTRAL,
        SICK,
    }

    public string text { get; private set; }
    public Emotion emotion { get; private set; }
    public Vector3 location { get; private set; }
    public SerializedMonoBehaviour thinkingAbout { get; private set; }
    public int timeStamp { get; private set; }

    public Thought(string text, Emotion emotion = Emotion.NEUTRAL, SerializedMonoBehaviour thinkingAbout = null) {
        this.text = text;
        this.emotion = emotion;
        this.thinkingAbout = thinkingAbout;
        // The timestamp is taken from the park clock at construction, not when setLocation is
        // called.
        timeStamp = ParkInfo.ParkTime;
    }

    public void setLocation(Vector3 location) {
        this.location = location;
    }
}
