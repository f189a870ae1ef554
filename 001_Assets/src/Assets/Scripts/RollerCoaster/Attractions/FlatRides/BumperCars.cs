/*
 * Runs the bumper-car ride. Awake spawns twelve disabled cars as children at random spots and
 * headings. While the station is active, tick enables them until a timer comes within 5 s of the
 * configured duration. Each ride start resets that timer, notifies every car and starts a looping
 * sound per car. For two specific customized names it also spawns a ball once. Guests may leave
 * when the timer reaches the duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BumperCars : FlatRide {

    /// <summary>
    /// Seconds of active running in the current ride. tick advances it only while the station is
    /// active.
    /// </summary>
    [Serialized]
    private float runningForSeconds = 0.0f;

    [SerializeField]
    private BumperCar[] bumperCarGOs;

    [SerializeField]
    private FabricEvent[] runLoopSounds;

    [SerializeField]
    private BumperCarBall bumperCarBallGO;

    [SerializeField]
    private Collider floorCollider;
    private BumperCarBall bumperCarBall;

    private List<BumperCar> cars = new List<BumperCar>();

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingDuration durationSettings = new AttractionSettingDuration(60);

    protected override void Awake() {
        for (int i = 0; i < 12; i++) {
            // Prefabs are used in turn. With three prefabs, the cars cycle through 0, 1, 2, 0 and
            // so on.
            BumperCar newBumperCar = Instantiate(bumperCarGOs[i % bumperCarGOs.Length]);
            newBumperCar.bumperCars = this;
            newBumperCar.transform.parent = transform;
            newBumperCar.transform.localPosition = new Vector3(UnityEngine.Random.Range(-this.xSize / 2 + 0.5f, this.xSize / 2 - 0.5f), 0, UnityEngine.Random.Range(-this.zSize / 2 + 0.5f, this.zSize / 2 - 0.5f));
            Vector3 ladlol = newBumperCar.transform.localEulerAngles;
            ladlol.y = UnityEngine.Random.Range(0, 360);
            newBumperCar.transform.localEulerAngles = ladlol;
            // Cars start disabled and stay idle until tick turns them on.
            newBumperCar.enabled = false;
            cars.Add(newBumperCar);
        }

        base.Awake();

        durationSettings.onDurationChanged += onDurationChanged;
        addAttractionSetting(durationSettings);
    }

    public override void Start() {
        base.Start();

        if (isPreview) {
            for (int i = 0; i < cars.Count; i++) {
                cars[i].gameObject.SetActive(false);
            }
        }

        // Ignoring car–floor collisions lets cars slide at height 0, where LateUpdate pins them,
        // without floor contacts. The for loop is the body of the if, and the else logs a missing
        // floor.
        if(floorCollider != null)
        for (int i = 0; i < cars.Count; i++) {
            foreach(Collider col in cars[i].GetComponents<Collider>())
                Physics.IgnoreCollision(floorCollider, col);
        }
        else {
            Debug.LogError("floorCollider has not been assigned to BumperCars!");
        }
    }

    public override void onStartRide() {
        base.onStartRide();
        runningForSeconds = 0.0f;

        for (int i = 0; i < cars.Count; i++) {
            cars[i].onStartRide();
            Fabric.EventManager.Instance.PostEvent(runLoopSounds[i%runLoopSounds.Length].name, cars[i].gameObject);
        }

        // The ball is created on the first matching ride start and then kept. Later rides reuse
        // it, and it adds 0.05 excitement from then on.
        if (bumperCarBall == null) {
            if(getCustomizedName() == "Autoball" ||
               getCustomizedName() == "Top Gear") {

                bumperCarBall = Instantiate(bumperCarBallGO);
                bumperCarBall.bumperCars = this;
                bumperCarBall.transform.position = transform.position;
                bumperCarBall.transform.parent = transform;
            }
        }
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        // Cars drive only until 5 s before the end: with a 60 s duration they stop at 55 s and
        // guests leave at 60 s. A car switched off here gets its loop sound stopped just once,
        // because the stop is posted only while the car is still enabled.
        bool fullSpeed = runningForSeconds < durationSettings.duration - 5;
        for (int i = 0; i < cars.Count ; i++) {
            if (cars[i].enabled && !fullSpeed) {
                Fabric.EventManager.Instance.PostEvent(runLoopSounds[i % runLoopSounds.Length].name, Fabric.EventAction.StopSound, cars[i].gameObject);
            }
            cars[i].enabled = fullSpeed;
        }

        runningForSeconds += Time.deltaTime;
    }

    public override bool shouldLetGuestsOut()
    {
        bool shouldAllowPeopleToLeave = runningForSeconds >= durationSettings.duration;
        return shouldAllowPeopleToLeave;
    }

    public override float getExcitementRating()
    {
        float rating = base.getExcitementRating();
        if (bumperCarBall != null) {
            rating += 0.05f;
        }
        return rating;
    }

    protected override void OnDestroy() {
        // Removes the handler added in Awake.
        durationSettings.onDurationChanged -= onDurationChanged;
        base.OnDestroy();
    }

    private void onDurationChanged(int newDuration) {
        duration = newDuration;
    }
}
