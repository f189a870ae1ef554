/*
 * Plays the microphone through an AudioSource while micEnabled is set. Update starts a looping
 * 10-second, 44.1 kHz capture when the flag turns on, and stops it and clears the clip when the
 * flag turns off.
 */
using UnityEngine;

public class TatMicrophone : MonoBehaviour
{
    private AudioSource source;
    public bool micEnabled = false;
    private bool recording;

    void Start()
    {
        source = GetComponent<AudioSource>();
        if (source == null) source = gameObject.AddComponent<AudioSource>();
    }

    void Update()
    {
        if (!recording)
        {
            if (micEnabled)
            {
                StartRecording();
            }
        }
        else
        {
            if (!micEnabled)
            {
                EndRecording();
            }
        }
    }

    private void StartRecording()
    {
        source.clip = Microphone.Start("Built-in Microphone", true, 10, 44100);
        source.loop = true;
        source.Play();
        // recording follows micEnabled, so Update acts only when the flag changes.
        recording = micEnabled = true;
    }

    private void EndRecording()
    {
        source.Stop();
        Microphone.End("Built-in Microphone");
        source.clip = null;
        recording = micEnabled = false;
    }
}
