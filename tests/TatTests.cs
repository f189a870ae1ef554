using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// J46/J47: the Tat toolkit plays a sound object through a pooled voice, and an RTPC value modulates it.
public class TatTests
{
    static readonly TatInstance instance = TatExample.Run(_ => { });

    [Fact]
    public void PlaySoundPlaysTheClipThroughAPooledVoice()
    {
        var source = instance.instanceChildren[0].source;
        Assert.Equal("beep", source.clip.name);
        Assert.True(source.isPlaying);
        Assert.Equal(1f, source.pitch, 3);
    }

    [Fact]
    public void RtpcValueSetsVolumeAndStopReturnsTheVoice()
    {
        var child = instance.instanceChildren[0];
        TatRtpcDict.SetValue("speed", 1f);
        instance.CheckParameters(true);
        float full = child.source.volume;
        TatRtpcDict.SetValue("speed", 0.25f);
        instance.CheckParameters(true);
        Assert.True(child.source.volume < full * 0.5f);

        TatManager.Stop(instance, 0f);
        EngineHost.Step(0.1f);
        Assert.False(child.source.isPlaying);
        Assert.Contains(child, TatPoolHostController.Instance.availableVoices);
    }
}
