using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// J46/J47: the Tat toolkit plays a sound object through a pooled voice, and an RTPC value modulates it.
public class TatTests
{
    static readonly TatInstance instance = TatExample.Run(_ => { });

    // J46 play sounds
    [Fact]
    public void PlaySoundPlaysTheSoundsClipAtThePositionThroughAPooledVoice()
    {
        var played = TatManager.PlaySound(instance.sound, new Vector3(3f, 0f, 4f));
        var source = played.instanceChildren[0].source;
        Assert.Same(((TatSound)instance.sound).Items[0].clip, source.clip);
        Assert.True(source.isPlaying);
        Assert.Equal(new Vector3(3f, 0f, 4f), source.transform.position);
        TatManager.Stop(played, 0f);
        EngineHost.Step(0.1f);

        // in a container an octave up, the sound plays at the pitch of both
        var container = ScriptableObject.CreateInstance<TatSoundContainer>();
        container.name = "Group";
        container.audioProp.MainPitch = 12;
        container.containerItems.Add(new TatSoundContainer.Item { sound = instance.sound });
        played = TatManager.PlaySound(container, Vector3.zero);
        Assert.Equal(2f, played.instanceChildren[0].source.pitch, 3);
        TatManager.Stop(played, 0f);
        EngineHost.Step(0.1f);

        // a plain clip plays through a pooled voice at the position
        var clip = AudioClip.Create("click", 44100, 1, 44100, false);
        TatManager.PlayClip(clip, new Vector3(1f, 0f, 2f));
        var clipSource = Object.FindObjectsOfType<TatChildController>().Single(c => c.source.clip == clip).source;
        Assert.True(clipSource.isPlaying);
        Assert.Equal(new Vector3(1f, 0f, 2f), clipSource.transform.position);

        // of two plays of a sound, stopping the youngest stops the second and the oldest the first; with none left, nothing
        var twice = ScriptableObject.CreateInstance<TatSound>();
        twice.name = "Twice";
        twice.Items.Add(new TatSound.Item { clip = AudioClip.Create("tick", 44100, 1, 44100, false) });
        var first = TatManager.PlaySound(twice, Vector3.zero).instanceChildren[0].source;
        EngineHost.Step(0.1f);
        var second = TatManager.PlaySound(twice, Vector3.zero).instanceChildren[0].source;
        TatManager.Stop(twice, TatManager.StopMode.youngest, 0f);
        EngineHost.Step(0.1f);
        Assert.True(first.isPlaying);
        Assert.False(second.isPlaying);
        TatManager.Stop(twice, TatManager.StopMode.oldest, 0f);
        EngineHost.Step(0.1f);
        Assert.False(first.isPlaying);
        TatManager.Stop(twice, TatManager.StopMode.oldest, 0f);

        // a scene that has its own ambience plays it and not the fallback
        var config = TatManager.Instance.config;
        var ambience = ScriptableObject.CreateInstance<TatSound>();
        ambience.Items.Add(new TatSound.Item { clip = AudioClip.Create("wind", 44100, 1, 44100, false) });
        var fallback = ScriptableObject.CreateInstance<TatSound>();
        fallback.Items.Add(new TatSound.Item { clip = AudioClip.Create("hum", 44100, 1, 44100, false) });
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        config.scenes.Add(new OnSceneChangeEvent { sceneName = scene.name, sound = ambience });
        config.fallbackScene = new OnSceneChangeEvent { sceneName = "Fallback", sound = fallback };
        TatManager.Instance.SceneChange(scene);
        config.scenes.Clear();
        config.fallbackScene = new OnSceneChangeEvent();
        var playing = Object.FindObjectsOfType<TatChildController>().Where(c => c.source.isPlaying).Select(c => c._parentSound).ToList();
        Assert.Contains(ambience, playing);
        Assert.DoesNotContain(fallback, playing);
        TatManager.Stop(ambience, TatManager.StopMode.all, 0f);
        TatManager.Stop(fallback, TatManager.StopMode.all, 0f);
        EngineHost.Step(0.1f);
    }

    // J47 RTPC, mix and voice pooling
    [Fact]
    public void RtpcValueSetsVolumeAndStopReturnsTheVoice()
    {
        TatRtpcDict.SetValue("speed", 1f);
        var played = TatManager.PlaySound(instance.sound, Vector3.zero);
        var child = played.instanceChildren[0];
        played.CheckParameters(true);
        float full = child.source.volume;
        TatRtpcDict.SetValue("speed", 0.25f);
        played.CheckParameters(true);
        Assert.True(child.source.volume < full);

        TatManager.Stop(played, 0f);
        EngineHost.Step(0.1f);
        Assert.False(child.source.isPlaying);
        Assert.Contains(child, TatPoolHostController.Instance.availableVoices);
    }
}
