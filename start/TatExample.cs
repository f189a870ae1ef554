/*
 * Builds a minimal Tat audio setup by hand and plays one sound through it. The setup is a config
 * with no scenes, a voice prefab and a TatManager host. The speed RTPC is set before and after
 * playing, and the voice's source state is logged each time.
 */
using System;
using UnityEngine;

// The Tat toolkit as a game loads it: a TatManager in a scene, one sound object played, one RTPC changed.
public static class TatExample
{
    public static TatInstance Run(Action<string> log)
    {
        var config = ScriptableObject.CreateInstance<TatConfig>();
        config.scenes = new System.Collections.Generic.List<OnSceneChangeEvent>();
        config.mixerPitchSubsriptions = new System.Collections.Generic.List<MixerPitchSubscription>();
        config.CheckSceneChanges = false;
        var voice = EngineHost.CreatePrefab("TatChild", typeof(AudioSource), typeof(TatChildController));

        var host = new GameObject("TatManager");
        // The host stays inactive while its components are added, so the pool's prefab and the
        // manager's config are already set when Unity runs their activation callbacks.
        host.SetActive(false);
        host.AddComponent<TatPoolHostController>().AudioChildPrefab = voice;
        host.AddComponent<TatManager>().config = config;
        host.SetActive(true);
        EngineHost.Step(1f / 60f);

        var sound = ScriptableObject.CreateInstance<TatSound>();
        sound.name = "Example";
        sound.Items.Add(new TatSound.Item { clip = AudioClip.Create("beep", 44100, 1, 44100, false) });
        sound.audioProp.MainPitch = 0;
        sound.volumeDb = -6;
        sound.rtpcProp.rtpcItems.Add(new TatRtpcItem { rtpcName = "speed", inputParameter = TatManager.gameParameters.rtpc, parametertTarget = TatManager.RtpcTargets.volume, onTriggerOnly = false });

        TatRtpcDict.SetValue("speed", 1f);
        var instance = TatManager.PlaySound(sound, Vector3.zero);
        var source = instance.instanceChildren[0].source;
        log($"playing {source.clip.name}: {source.isPlaying}, volume {source.volume:0.###}, pitch {source.pitch:0.###}");
        TatRtpcDict.SetValue("speed", 0.5f);
        instance.CheckParameters(true);
        log($"speed 0.5: volume {source.volume:0.###}");
        EngineHost.Step(1f / 60f);
        return instance;
    }
}
