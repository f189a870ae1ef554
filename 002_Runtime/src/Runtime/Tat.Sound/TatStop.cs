// Sound object that, when triggered, stops the instances of another sound object.
[System.Serializable]
public class TatStop : TatSoundObject
    {
    public TatSoundObject soundObject;
    public TatManager.StopMode _StopMode = TatManager.StopMode.all;
    public float fadeToStop = -1f;
    }
