using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// J46/J47: the Tat toolkit plays a sound object through a pooled voice, and an RTPC value modulates it.
public class TatTests
{
    /// <summary>
    /// Static, so the example runs once and both tests share its sound.
    /// </summary>
    static readonly TatInstance instance = TatExample.Run(_ => { });

    // J46 play sounds
    [Fact]
    public void PlaySoundPlaysTheSoundsClipAtThePositionThroughAPooledVoice()
    {
        var played = TatManager.PlaySound(instance.sound, new Vector3(3f, 0f, 4f));
        // The first child voice is the one playing the sound's item.
        var source = played.instanceChildren[0].source;
        Assert.Same(((TatSound)instance.sound).Items[0].clip, source.clip);
        Assert.True(source.isPlaying);
        Assert.Equal(new Vector3(3f, 0f, 4f), source.transform.position);
        TatManager.Stop(played, 0f);
        // A step lets the stop take effect before the next sound plays.
        EngineHost.Step(0.1f);

        // in a container an octave up, the sound plays at the pitch of both
        var container = ScriptableObject.CreateInstance<TatSoundContainer>();
        container.name = "Group";
        // 12 semitones gives a pitch ratio of 2^(12/12) = 2.
        container.audioProp.MainPitch = 12;
        container.containerItems.Add(new TatSoundContainer.Item { sound = instance.sound });
        played = TatManager.PlaySound(container, Vector3.zero);
        Assert.Equal(2f, played.instanceChildren[0].source.pitch, 3);
        TatManager.Stop(played, 0f);
        EngineHost.Step(0.1f);
    }

    // J47 RTPC, mix and voice pooling
    [Fact]
    public void RtpcValueSetsVolumeAndStopReturnsTheVoice()
    {
        TatRtpcDict.SetValue("speed", 1f);
        var played = TatManager.PlaySound(instance.sound, Vector3.zero);
        var child = played.instanceChildren[0];
        // Volume is read only after CheckParameters, so it reflects the current RTPC value.
        played.CheckParameters(true);
        float full = child.source.volume;
        TatRtpcDict.SetValue("speed", 0.25f);
        played.CheckParameters(true);
        Assert.True(child.source.volume < full);

        TatManager.Stop(played, 0f);
        // One step lets the voice stop and return to the pool.
        EngineHost.Step(0.1f);
        Assert.False(child.source.isPlaying);
        Assert.Contains(child, TatPoolHostController.Instance.availableVoices);
    }
}
