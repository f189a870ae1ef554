/*
 * Holds the game's shared audio references in one ScriptableSingleton asset. It covers the master
 * mixer and its groups, a ride jukebox, Fabric events for building, guests, ride gates and
 * weather, and two one-shot AudioSource objects. Besides holding these references, the class only
 * sets up pools for the two one-shot sources.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundAssetManager : ScriptableSingleton<SoundAssetManager> {

    public Jukebox rideJukebox;
    public AudioMixer masterMixer;
    public AudioMixerGroup worldSfxMixer;
    public AudioMixerGroup footstepAudioMixer;
    
    public AudioSource footstepOneShotSoundGO;
    public AudioSource worldSfxOneShotSoundGO;
    
    public FabricEvent buildError;
    public FabricEvent mapTurn;
    public FabricEvent buildTerraform;
    public FabricEvent buildWater;
    public FabricEvent buildPathTunnel;
    public FabricEvent personFootstep;
    public FabricEvent personFootstepPuke;
    public FabricEvent personVomit;
    public FabricEvent guestSpendMoney;
    public FabricEvent rideGateOpen;
    public FabricEvent rideGateClose;
    public FabricEvent ambient;
    public FabricEvent lightning;
    public FabricEvent thunder;
    /// <summary>
    /// The two ambient entries are plain strings, unlike the FabricEvent fields above.
    /// </summary>
    public string ambientRain;
    public string ambientSun;

    /// <summary>
    /// Called when a game starts. It is the only code here that calls CreatePool on the two
    /// one-shot sources.
    /// </summary>
    public void onStartGame() {
        footstepOneShotSoundGO.CreatePool();
        worldSfxOneShotSoundGO.CreatePool();
    }

}
