using System;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The park's world around the guests: overlays, weather, time, scenario goals and the editor, camera, notifications, wildlife.
public class WorldTests
{
    // J34 overlay visualizers
    [Fact]
    public void OverlaysColourPathsAndGuestsAndToggleGridAndUnderground()
    {
        var park = GameSession.Park;
        // Up to 20000 frames for a first guest, whom the people overlay can colour.
        GameSession.Frames(20000, () => park.getGuests().Count > 0);
        var window = GameSession.OpenFromMenu<ParkVisualizersWindow>();
        var effect = Camera.main.GetComponent<StatsViewImageEffect>();
        // Kept so finally can restore the grid.
        bool grid = Settings.Instance.showGrid;
        Toggle Control(string name) { return window.transform.Find(name).GetComponent<Toggle>(); }
        var people = window.transform.Find("peopleVisualizationDropdown").GetComponent<Dropdown>();
        try
        {
            GameSession.Press(Control("toggleShowTrash"));
            // Option 1 colours people by happiness; option 0, set below, turns it off.
            people.value = 1;
            var path = park.GetComponentsInChildren<Path>().First();
            var guest = park.getGuests()[0];
            guest.Happiness = 0.1f; // an unhappy guest shows the bad end of the palette
            // Overlays come in over several frames, up to 600.
            GameSession.Frames(600, () => Replacement(path, "TrashVis") != null && Replacement(guest, "PersonStatVisualizerHappiness") != null);
            Assert.True(effect.enabled);
            Assert.NotNull(Replacement(path, "TrashVis"));
            // The colour the overlay should use, read from the same palette at his happiness.
            var happy = ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient.Evaluate(guest.Happiness);
            Assert.Equal(happy.g, Replacement(guest, "PersonStatVisualizerHappiness").replacementMaterial.color.g, 2); // (red to green) his happiness may move a hair after the overlay's update
            Assert.True(happy.r > happy.g);

            // Each press flips the grid setting.
            GameSession.Press(Control("terrainGridToggle"));
            Assert.Equal(!grid, Settings.Instance.showGrid);
            GameSession.Press(Control("undergroundToggle"));
            Assert.True(park.undergroundModeUserRequestEnabled);
            // Pressed twice, so underground mode ends as it began.
            GameSession.Press(Control("undergroundToggle"));
            Assert.False(park.undergroundModeUserRequestEnabled);

            GameSession.Press(Control("toggleShowTrash"));
            people.value = 0;
            // Sixty frames for the replacements to go.
            GameSession.Frames(60);
            Assert.Null(Replacement(path, "TrashVis"));
            Assert.Null(Replacement(guest, "PersonStatVisualizerHappiness"));
        }
        finally
        {
            // Pressed only when the setting differs, since each press flips it.
            if (Settings.Instance.showGrid != grid) GameSession.Press(Control("terrainGridToggle"));
            window.windowFrame.close();
            GameSession.Frames(60);
        }
        // Closing the window turns the stats image effect off.
        Assert.False(effect.enabled);
    }

    static MaterialReplacementManager.ReplacementEntry Replacement(Component c, string tag)
    {
        var manager = c.GetComponent<MaterialReplacementManager>();
        // Null when the component's object has no replacement manager.
        return manager == null ? null : manager.getReplacementEntry(tag);
    }

    // J35 weather: the scenario editor's climate tab gives a month storms and heat; the scenario played, that month brings a
    // storm with rain and lightning
    [Fact]
    public void TheClimateEditorsStormyMonthBringsAStormWithRainAndLightning()
    {
        // Waits at least one frame, until a park exists.
        GameSession.Frames(1, () => GameSession.Park != null);
        string kept = GameController.savegamesPath + "world-kept.park", path = GameController.scenariosPath + "World stormy.scenario";
        // Saved so finally can bring this park back.
        GameController.Instance.saveGame(kept, false);
        try
        {
            GameSession.OpenScenarioEditor();
            var edited = GameSession.LoadFromOptions(GameController.builtInScenariosPath + "/Sandbox small.scenario");
            // For example, at time 130 NextWeek is 150, and the max raises it to 300.
            int change = Math.Max(NextWeek, 300); // the editor's clock stands at the scenario's start; the first month of a park is always sunny
            // getMonth counts from 1 and Climate from 0: a change at 300 falls in month 2, index
            // 1.
            int month = Calendar.getMonth(change) - 1;
            // The month's lowest temperature before editing, used for the range checked later.
            float min = edited.weatherController.Climate[month].MinTemperature;
            var window = GameSession.OpenFromMenu("ScenarioEditorWindow");
            var climate = GameSession.OpenTab<ClimateTabPanel>(window);
            var presets = Field<Dropdown>(climate, "presetsDrowdown");
            presets.value = presets.options.Count - 2; // a preset ("Rainy"): its months draw their weather by its rates
            Assert.InRange(edited.weatherController.Climate[month].RainChance, 0.01f, 1f);
            presets.value = presets.options.Count - 1; // "Custom": the month's sliders
            var months = Field<Dropdown>(climate, "monthsDropdown");
            // Twelve months, so indexes 0 to 11 address the dropdown directly.
            Assert.Equal(12, months.options.Count);
            months.value = month;
            Field<Slider>(climate, "sunnySlider").value = 0f;
            Field<Slider>(climate, "cloudySlider").value = 0f;
            Field<Slider>(climate, "rainySlider").value = 0f;
            // With every other weight at 0, only storms remain for that month.
            Field<Slider>(climate, "stormySlider").value = 1f;
            var temperature = Field<RangeSlider>(climate, "temperatureSlider");
            // Max is set first, so min is set beneath a max of 31.
            temperature.maxValue = 31f;
            temperature.minValue = 30f;
            // The editor window is closed before saving.
            window.GetComponentInParent<UIWindowFrame>().close();
            GameSession.SaveFromOptions("World stormy");

            var park = GameSession.StartFromTitle(path, false);
            var weather = park.weatherController;
            // The slider values arrived in the climate of the played park.
            Assert.Equal(1f, weather.Climate[month].Weathers.OfType<WeatherController.Stormy>().Single().Rate);
            Assert.Equal(30f, weather.Climate[month].MinTemperature);
            var lightLight = Object.FindObjectOfType<LightMoodController>().keyLight; // the scene's sun
            // JumpBefore leaves one second to go, so the weather changes during play.
            JumpBefore(change);
            // Up to 120 frames past the change for the storm to set in.
            GameSession.Frames(120, () => ParkInfo.ParkTime >= change && weather.IsStorming);
            Assert.True(weather.IsStorming && weather.IsRaining);
            Assert.Same(weather.stormySprite, weather.getCurrentWeatherSprite());
            Assert.Contains(Object.FindObjectOfType<WeatherCurrentVisualizer>().weatherImages, i => i.sprite == weather.stormySprite); // the menu bar's weather display
            // The lower bound is loose, 50 below the lower of the old minimum and 30. The upper
            // bound is the new maximum.
            Assert.InRange(weather.Temperature, Mathf.Min(min, 30f) - 50f, 31f);
            Assert.Equal(TextUtility.formatTemperature(weather.Temperature), Object.FindObjectOfType<TemperatureVisualizer>().GetComponent<Text>().text); // its temperature display
            var rain = Object.FindObjectOfType<RainController>();
            Assert.True(rain.lightning);
            var before = Object.FindObjectsOfType<ParticleSystem>();
            // A strike is a particle system that was not there before, is not part of the rain,
            // and lies inside the park's box.
            Func<ParticleSystem, bool> strike = p => !before.Contains(p) && !p.transform.IsChildOf(rain.transform) && p.transform.position.y <= park.ySize && new Rect(0, 0, park.xSize, park.zSize).Contains(new Vector2(p.transform.position.x, p.transform.position.z));
            // Played fast so a strike can come within 700 frames; finally returns to speed 1.
            GameSession.Press(KeyCode.Alpha3); // the fastest speed
            GameSession.Frames(700, () => Object.FindObjectsOfType<ParticleSystem>().Any(strike));
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => strike(p)); // a lightning strike in the park
            Assert.True(lightLight.intensity < 0.9f); // the light dims in the rain
        }
        finally
        {
            // Back to speed 1 before the kept park returns.
            GameSession.Press(KeyCode.Alpha1);
            GameSession.ContinueFromTitle(kept);
            // The scenario is removed from the list and from disk even when an assert fails.
            SavegameManager.Scenarios.unregisterFile(path);
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
        }
    }

    static T Field<T>(object o, string name)
    {
        // GetField returns null for a missing name, so a renamed field fails here with a
        // NullReferenceException.
        return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);
    }

    // moves the park's clock to a second before `time` (a week starts every 75 seconds, a month every 300)
    static void JumpBefore(int time)
    {
        int now = ParkInfo.ParkTime;
        ParkInfo.ParkTime = 0;
        // Setting 0 and reading back gives what the clock adds to any value set; call it s.
        int sinceLoad = ParkInfo.ParkTime;
        // Subtracting s makes the clock read time - 1. With s 40 and time 300, setting 259 reads
        // 299.
        ParkInfo.ParkTime = time - 1 - sinceLoad;
    }

    /// <summary>
    /// The start of the next week, strictly after now: at 130 it is 150, and at 150 it is 225.
    /// </summary>
    static int NextWeek { get { int now = ParkInfo.ParkTime; return now - now % 75 + 75; } }

    // J36 time: calendar, speed buttons, pause; the menu bar's date and (J35) the month's forecast gauge follow the month
    [Fact]
    public void TheCalendarAdvancesByWeeksAndTheSpeedButtonsSetGameSpeedAndPause()
    {
        var park = GameSession.Park;
        int weekBefore = Calendar.getWeek();
        int changedTo = -1;
        // Records the week number the event reports.
        EventManager.OnWeekChangedHandler onWeek = w => changedTo = w;
        EventManager.Instance.OnWeekChanged += onWeek;
        var date = Object.FindObjectOfType<DateVisualizer>().GetComponent<Text>();
        var forecast = Object.FindObjectOfType<WeatherForecastVisualizer>().GetComponent<Image>();
        string shown = date.text;
        int month = Calendar.getMonth();
        try
        {
            // The next multiple of 300 after now: at 610 it is 900.
            JumpBefore(ParkInfo.ParkTime - ParkInfo.ParkTime % 300 + 300); // the week that starts the next month
            // Up to 120 frames for the week event and the month change.
            GameSession.Frames(120, () => changedTo >= 0 && Calendar.getMonth() != month);
            Assert.Equal(Calendar.getWeek(), changedTo);
            Assert.NotEqual(weekBefore, changedTo);
            // Twelve months of 300 make a year of 3600, so time 900 is month 4.
            Assert.Equal(Calendar.getMonth(ParkInfo.ParkTime), ParkInfo.ParkTime % 3600 / 300 + 1);
            Assert.Equal(I18N.GetString("Year {0}, {1}", Calendar.getYear(), Calendar.getMonthName(Calendar.getMonth())), date.text);
            Assert.NotEqual(shown, date.text);
            // Up to 600 frames for the gauge to reach the month's remaining share.
            GameSession.Frames(600, () => Mathf.Abs(forecast.fillAmount - (1f - Calendar.getMonthProgress())) < 0.01f);
            Assert.Equal(1f - Calendar.getMonthProgress(), forecast.fillAmount, 1); // full again as the month starts

            var fast = Object.FindObjectsOfType<TimeSpeedControlButton>().Single(b => b.speedLevel == 3); // the menu bar's speed buttons
            var pause = Object.FindObjectsOfType<TimeSpeedControlButton>().Single(b => b.speedLevel == 0);
            // Called directly, without pointer data.
            fast.OnPointerClick(null);
            Assert.Equal(3f, Time.timeScale);
            // The pressed button is tinted away from white.
            Assert.NotEqual(Color.white, fast.image.color);
            float t = Time.time;
            GameSession.Frames(60);
            // Sixty frames at scale 3 gave 3 game seconds, so each frame counts 1/60 s.
            Assert.Equal(3f, Time.time - t, 1);

            pause.OnPointerClick(null);
            Assert.Equal(0f, Time.timeScale);
            // Pausing clears the fast button's tint.
            Assert.Equal(Color.white, fast.image.color);
            int parkTime = ParkInfo.ParkTime;
            GameSession.Frames(120);
            // While paused, the park clock stands still over 120 frames.
            Assert.Equal(parkTime, ParkInfo.ParkTime);
        }
        finally
        {
            // Unhooked and returned to speed 1 even when an assert fails.
            EventManager.Instance.OnWeekChanged -= onWeek;
            GameSession.Press(KeyCode.Alpha1);
        }
    }

    // J39 scenario goals and rewards
    [Fact]
    public void AMetGoalIsRewardedAtTheWeeklyCheckAndShowsItsProgress()
    {
        var park = GameSession.Park;
        var info = park.parkInfo;
        // At least 2000, so the money goal of 1000 is met.
        if (info.money < 2000) info.moneyTransaction(2000, MonthlyTransactions.Transaction.REWARD);
        var goals = park.scenario.goals;
        var met = new MoneyGoal { value = 1000, isOptional = true };
        met.addReward(new MoneyGoalReward { value = 700 });
        // 100000 above the current money, out of reach by the check.
        var unmet = new MoneyGoal { value = info.money + 100000, isOptional = true };
        goals.addGoal(met);
        goals.addGoal(unmet);
        try
        {
            // Run after adding, so both goals are set up before the window and the check read
            // them.
            goals.initialize();
            // A click on the entrance opens the park info window, and the newest one is taken.
            GameSession.ClickOn(park.parkEntrances[0]);
            var tab = GameSession.OpenTab<ParkGoalsTab>(Object.FindObjectsOfType<ParkInfoWindow>().Last());
            var panels = tab.GetComponentsInChildren<ParkGoalPanel>();
            Assert.Equal(2, panels.Length);
            // The unmet goal's slider shows its progress, to three places.
            Assert.Equal(unmet.progress, panels.Single(p => p.getObject() == unmet).GetComponentsInChildren<Slider>(true)[0].value, 3);
            tab.GetComponentInParent<UIWindowFrame>().close();

            // Jumps to one second before the next week starts, where the goals are checked.
            JumpBefore(NextWeek);
            // Read after the jump and before the reward.
            float money = info.money;
            GameSession.Frames(120, () => met.hasReceivedRewards);
            Assert.True(met.hasReceivedRewards);
            Assert.False(unmet.hasReceivedRewards);
            Assert.True(info.money >= money + 700 - 100); // the reward less what the park spent meanwhile
            Assert.Contains(NotificationBar.Instance.GetComponentsInChildren<Text>(true), t => t.text.Contains(met.description));
        }
        finally
        {
            // Both goals are removed again, so the scenario keeps only its own.
            goals.removeGoal(met);
            goals.removeGoal(unmet);
        }
    }

    // J40 from the title, a new scenario's park size window refuses a size out of range; the editor opens the shipped
    // scenario, J03 puts land up for sale with its land tools, places a guest spawn with its spawn tool, its window gives
    // it a goal with a reward, start money, land price and guest settings, and saves it as a scenario; J39 played, that
    // goal is open, that land for sale and the spawn there
    [Fact]
    public void TheScenarioEditorsGoalsMoneyAndGuestSettingsAreSavedAndPlayed()
    {
        GameSession.Frames(1, () => GameSession.Park != null);
        // Up to 3000 frames for the loading screen to go.
        GameSession.Frames(3000, () => GameObject.FindGameObjectWithTag("LoadingScreen") == null); // the start's loading screen is gone
        string kept = GameController.savegamesPath + "world-kept.park", path = GameController.scenariosPath + "World edited.scenario";
        // Saved so finally can restore this park.
        GameController.Instance.saveGame(kept, false);
        try
        {
            var blank = GameSession.OpenScenarioEditor();
            var sizeWindow = Object.FindObjectOfType<ParkSizeSettingsWindow>();
            GameSession.Frames(1);
            Assert.Equal(blank.xSize.ToString(), sizeWindow.widthText.text);
            int xSize = blank.xSize;
            // An empty width and a width of 10 both leave the size as it was.
            GameSession.Type(sizeWindow.widthText, "");
            Assert.Equal(xSize, blank.xSize);
            GameSession.Type(sizeWindow.widthText, "10");
            Assert.Equal(xSize, blank.xSize);
            GameSession.Type(sizeWindow.widthText, "40");
            GameSession.Type(sizeWindow.lengthText, "35");
            Assert.Equal((40, 35), (blank.xSize, blank.zSize)); // the width along x, the length along z, as the window shows them

            var edited = GameSession.LoadFromOptions(GameController.builtInScenariosPath + "/Sandbox small.scenario");
            Assert.True(GameController.Instance.isInScenarioEditor);
            Assert.Equal("Sandbox small", edited.parkName);
            var land = GameSession.OpenTool<ScenarioLandTools>("Landscape"); // J03 the editor's land tools offer land outside the park for sale
            GameSession.Press(Field<Toggle>(land, "forSaleToggle"));
            // The drag from 2,2 to 3,3 covers four tiles; the two corners are checked.
            GameSession.Drag(2, 2, 3, 3);
            GameSession.CloseTool(land);
            Assert.Equal(LandPatch.OwnershipState.FOR_SALE, edited.getTerrain(2, 2).Ownership);
            Assert.Equal(LandPatch.OwnershipState.FOR_SALE, edited.getTerrain(3, 3).Ownership);
            var spawns = GameSession.OpenTool<SpawnBuilderTab>("Landscape"); // and its guest spawns: one more on the road outside the park, a second there refused
            GameSession.Click(15.5f, 2.5f);
            // Counted after the first click; the second click on the same tile must not add one.
            int placed = edited.spawns.Count;
            GameSession.Click(15.5f, 2.5f);
            // Read before closing the tool, while the bubble is up.
            var occupied = Object.FindObjectOfType<MessageBubble>();
            GameSession.CloseTool(spawns);
            Assert.Contains(edited.spawns, p => p.intPosition.x == 15 && p.intPosition.z == 2);
            Assert.Equal(placed, edited.spawns.Count);
            Assert.Equal("This location is already occupied.", occupied.GetComponentInChildren<Text>().text);
            // The current rate, which the settings tab's slider must show.
            float spawnRate = edited.settings.maxGuestMultiplicator;
            var window = GameSession.OpenFromMenu("ScenarioEditorWindow");
            var goalsTab = GameSession.OpenTab<GoalsEditorTab>(window);
            var goalTypes = Field<Dropdown>(goalsTab, "dropdown");
            // Goal and reward kinds are picked by the text shown in their dropdowns.
            goalTypes.value = goalTypes.options.FindIndex(o => o.text == "Money");
            GameSession.Press(goalsTab.transform.Find("addGoal").GetComponent<Button>());
            var goal = Assert.IsType<MoneyGoal>(edited.scenario.goals.getGoals().Last());
            GameSession.Frames(1);
            var goalPanel = goalsTab.GetComponentsInChildren<GoalEditorPanel>().Single(p => p.getObject() == goal);
            var rewardTypes = Field<Dropdown>(goalPanel, "rewardTypesDropdown");
            rewardTypes.value = rewardTypes.options.FindIndex(o => o.text == "Money");
            GameSession.Press(Field<Button>(goalPanel, "addRewardButton"));
            GameSession.Press(Field<Toggle>(goalPanel, "optionalToggle"));
            Assert.IsType<MoneyGoalReward>(Assert.Single(goal.rewards));
            rewardTypes.value = rewardTypes.options.FindIndex(o => o.text == "Unlock research"); // J39: a research reward, its item picked in its dropdown
            GameSession.Press(Field<Button>(goalPanel, "addRewardButton"));
            GameSession.Frames(1);
            var unlock = Assert.IsType<UnlockResearchReward>(goal.rewards.Last());
            var items = Field<Dropdown>(goalPanel.GetComponentsInChildren<GoalOptionsEditorPanel>().Single(p => p.getObject() == unlock), "dropdown");
            // The last item in the list; the reward stores its index.
            items.value = items.options.Count - 1;
            Assert.Equal(items.options.Count - 1, unlock.optionIndex);
            rewardTypes.value = rewardTypes.options.FindIndex(o => o.text == "Unlock terrain"); // and a terrain reward, its land dragged while its toggle is on
            GameSession.Press(Field<Button>(goalPanel, "addRewardButton"));
            GameSession.Frames(1);
            var terrain = Assert.IsType<TerrainGoalReward>(goal.rewards.Last());
            var editing = goalPanel.GetComponentsInChildren<GoalTerrainEditorPanel>().Single(p => p.getObject() == terrain).toggle;
            GameSession.Press(editing);
            // 4,2 to 5,3 is two by two, four tiles, dragged while the panel's toggle is on.
            GameSession.Drag(4, 2, 5, 3);
            GameSession.Press(editing);
            Assert.Equal(4, terrain.terrain.tileCount);

            var finance = GameSession.OpenTab<FinanceTabPanel>(window);
            var money = Field<InputField>(finance, "moneyText");
            GameSession.Type(money, "12345");
            GameSession.Type(money, money.text); // clicked into again and left as it shows
            GameSession.Type(Field<InputField>(finance, "landTilePriceText"), "40");
            // The field shows the money formatted, while the park holds the number.
            Assert.Equal(("12,345.00", 12345f), (money.text, edited.parkInfo.money));
            Assert.Equal(40f, edited.parkInfo.landTilePrice);
            var guestSettings = GameSession.OpenTab<ParkSettingsPanel>(window);
            Assert.Equal(spawnRate, guestSettings.maxGuestModifierSlider.value);
            guestSettings.maxGuestModifierSlider.value = 0.5f;
            guestSettings.moneyRangeSlider.maxValue = 0.8f; // the guests' money range, its two handles
            guestSettings.moneyRangeSlider.minValue = 0.2f;
            guestSettings.tirednessSlider.value = 1f; // guests tire twice as soon
            window.GetComponentInParent<UIWindowFrame>().close();
            Assert.True(GameSession.Options().saveButton.interactable);
            GameSession.SaveFromOptions("World edited");
            // Registering reads the saved file's header back.
            var header = SavegameManager.Scenarios.registerFile(path, AbstractGameContent.ContentSource.USER_CREATED).savegameHeader;
            Assert.True(header.isScenario);
            Assert.Equal(12345f, header.money);
            Assert.Equal(0.5f, header.parkSettings.maxGuestMultiplicator);
            Assert.Equal((0.2f, 0.8f), (header.parkSettings.moneyRangeMin, header.parkSettings.moneyRangeMax));
            var savedGoal = Assert.IsType<MoneyGoal>(header.scenario.goals.getGoals().Last());
            Assert.True(savedGoal.isOptional);
            Assert.Equal(500f, savedGoal.rewards.OfType<MoneyGoalReward>().Single().value);
            Assert.Equal(unlock.optionIndex, savedGoal.rewards.OfType<UnlockResearchReward>().Single().optionIndex);
            Assert.Equal(4, savedGoal.rewards.OfType<TerrainGoalReward>().Single().terrain.tileCount);

            // Played from the title as a new park, outside the editor.
            var played = GameSession.StartFromTitle(path, false);
            Assert.False(GameController.Instance.isInScenarioEditor);
            // The edited goal is the played scenario's only one.
            Assert.IsType<MoneyGoal>(Assert.Single(played.scenario.goals.getGoals()));
            Assert.False(played.scenario.goals.hasCompletedAllParkGoals);
            Assert.Equal(LandPatch.OwnershipState.FOR_SALE, played.getTerrain(3, 3).Ownership);
            Assert.Contains(played.spawns, p => p.intPosition.x == 15 && p.intPosition.z == 2);
            GameSession.Frames(6000, () => played.getGuests().Count > 0); // the next guest comes within 90 s (Park's spawn cooldown)
            Assert.Equal(300, played.getGuests()[0].getUnitsToWalkUntilTired());
        }
        finally
        {
            // Restores the kept park and drops the scenario even when an assert fails.
            GameSession.ContinueFromTitle(kept);
            SavegameManager.Scenarios.unregisterFile(path);
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
        }
    }

    // J43 camera: pan, rotate, zoom, focus and follow
    [Fact]
    public void TheCameraPansRotatesZoomsFocusesAndFollowsAGuest()
    {
        var park = GameSession.Park;
        GameSession.Frames(20000, () => park.getGuests().Count > 0);
        var controller = GameController.Instance.cameraController;
        var cam = controller.transform;
        // Camera state restored in finally.
        var saved = controller.getSaveInfo();
        // The keys for moving up and rotating right under the player's bindings.
        var keys = new[] { "CameraMoveUp", "CameraRotateRight" }.Select(Bind).ToArray();
        // Centred so no edge scroll adds to the key moves.
        Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f));
        try
        {
            // A known starting point for the pan.
            controller.focusOn(new Vector3(15f, 0f, 15f));
            GameSession.Frames(2);
            var start = cam.position;
            Input.SetKey(keys[0], true);
            GameSession.Frames(30);
            Input.SetKey(keys[0], false);
            // Only the horizontal part of the view direction counts; the camera must move more
            // than half a unit along it.
            Assert.True(Vector3.Dot(cam.position - start, new Vector3(cam.forward.x, 0f, cam.forward.z)) > 0.5f); // W: ahead over the land

            float yaw = cam.eulerAngles.y;
            Input.SetKey(keys[1], true);
            // A one-frame tap; the snap turn then runs over 30 frames.
            GameSession.Frames(1);
            Input.SetKey(keys[1], false);
            GameSession.Frames(30);
            Assert.NotEqual(yaw, cam.eulerAngles.y, 0); // turned to the next snap angle (a half turn when off the grid)
            // Wraps yaw minus the snap angle into -45..45 around multiples of 90. With snap 45,
            // yaw 135 gives 0 and yaw 140 gives 5.
            float offGrid = Mathf.Repeat(cam.eulerAngles.y - Settings.Instance.cameraRotationSnapAngle + 45f, 90f) - 45f;
            Assert.Equal(0f, offGrid, 1);

            float zoom = controller.getZoomPercentage();
            Input.SetAxis("Zoom", 1f);
            GameSession.Frames(10);
            Input.SetAxis("Zoom", 0f);
            GameSession.Frames(30);
            // The zoom axis is held for 10 frames, then given 30 frames to settle.
            Assert.True(controller.getZoomPercentage() > zoom);

            var point = new Vector3(12f, 0f, 20f);
            controller.focusOn(point);
            // focusOn puts the point on the centre ray at once, with no frames waited.
            Assert.True(Distance(controller, point) < 0.01f);

            Guest guest = null; // a guest walking the paths, no one beside him: a click on him, his window's follow button
            // Up to 3000 frames for a roaming guest with nobody within 1 unit.
            GameSession.Frames(3000, () => (guest = park.getGuests().FirstOrDefault(g => g.visitingState == Guest.VisitingState.IN_PARK && g.currentBehaviour is RoamingBehaviour
                && Object.FindObjectsOfType<Person>().All(p => p == g || Vector3.Distance(p.transform.position, g.transform.position) > 1f))) != null);
            GameSession.ClickOn(guest);
            var window = GameSession.InfoWindow<Parkitect.UI.GuestInfoWindow>(guest);
            GameSession.Press(window.GetComponentInChildren<Parkitect.UI.GuestInfoTab>().transform.Find("follow").GetComponent<UnityEngine.UI.Button>());
            window.GetComponentInParent<Parkitect.UI.UIWindowFrame>().close();
            // 120 frames for the camera to reach him.
            GameSession.Frames(120);
            Assert.Same(guest.gameObject, controller.lockedOnto);
            Assert.True(Distance(controller, guest.transform.position) < 0.5f);
        }
        finally
        {
            controller.lockOnto(null);
            controller.restoreFromSaveInfo(saved);
            // Only the mappings Bind added are removed.
            foreach (var id in new[] { "CameraMoveUp", "CameraRotateRight" }) Unbind(id);
        }
    }

    // distance of a point from the camera's centre ray
    static float Distance(CameraController controller, Vector3 point)
    {
        var ray = controller.GetComponent<Camera>().ViewportPointToRay(new Vector3(0.5f, 0.5f));
        // ViewportPointToRay gives a unit direction, so the cross product's length is the point's
        // distance from the ray. A point 3 ahead and 0.4 aside gives 0.4.
        return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
    }

    /// <summary>
    /// The mappings Bind registered itself, which Unbind takes back.
    /// </summary>
    static readonly System.Collections.Generic.List<KeyMapping> added = new System.Collections.Generic.List<KeyMapping>();

    // the key the player's binding gives an action (the input asset's default when bound there, else a free key)
    static KeyCode Bind(string id)
    {
        var mapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(id);
        if (mapping == null)
        {
            // Each added mapping gets its own fixed key: F13 for the first, F14 for the next.
            mapping = new KeyMapping(id, KeyCode.None, KeyCode.F13 + added.Count);
            added.Add(mapping);
            ScriptableSingleton<InputManager>.Instance.registerKeyMapping(mapping);
        }
        var key = Settings.Instance.getKeyMapping(id);
        // The player's key wins; with none set, the fixed key is used.
        return key != KeyCode.None ? key : mapping.fixedKeyCode;
    }

    static void Unbind(string id)
    {
        var mapping = added.Find(m => m.keyIdentifier == id);
        // A mapping from the input asset is left in place.
        if (mapping == null) return;
        ScriptableSingleton<InputManager>.Instance.unregisterKeyMapping(mapping);
        added.Remove(mapping);
    }

    // J44 notifications and message bubbles
    [Fact]
    public void NotificationsShowInTheBarPanTheCameraOnClickAndSystemNotesAndBubblesFade()
    {
        Assert.NotNull(GameSession.Park);
        var controller = GameController.Instance.cameraController;
        var saved = controller.getSaveInfo();
        Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f)); // off the screen's edges, which scroll
        try
        {
            var location = new Vector3(18f, 0f, 22f);
            var entry = NotificationBar.Instance.addNotification(new Notification("World test", "a note", Notification.Type.DEFAULT, location));
            Assert.True(entry.transform.IsChildOf(NotificationBar.Instance.transform));
            Assert.Contains(entry.GetComponentsInChildren<Text>(true), t => t.text == "World test");
            // The entry's clickable child is "onClick".
            GameSession.Press(entry.transform.Find("onClick").GetComponent<Button>());
            GameSession.Frames(90);
            // 90 frames for the camera to pan to the note's location.
            Assert.True(Distance(controller, location) < 0.1f);

            SystemNotificationManager.Instance.spawnNotification("System", "content");
            // Two frames for the note to appear.
            GameSession.Frames(2);
            var note = SystemNotificationManager.Instance.GetComponentInChildren<SystemNotification>();
            Assert.True(note.gameObject.activeInHierarchy);
            var bubble = MessageBubble.launch("Hello");
            // Bubbles are parented to the windows controller.
            Assert.Same(UIWindowsController.Instance.transform, bubble.transform.parent);
            // Both are destroyed within 600 frames.
            GameSession.Frames(600, () => note == null && bubble == null);
            Assert.True(note == null && bubble == null);
        }
        finally
        {
            controller.restoreFromSaveInfo(saved);
        }
    }

    // J48 ambient wildlife: birds, things guests look at (flies: StaffJobTests, at a full trash bin)
    [Fact]
    public void BirdsFlyInFlocksAndGuestsLookAtInterestingThings()
    {
        var park = GameSession.Park;
        GameSession.Frames(20000, () => park.getGuests().Count > 0);
        // a park as big as the scenario editor's blank one (100x100) gets one to four bird flocks as it starts; this one is too small
        string kept = GameController.savegamesPath + "world-kept.park";
        // Saved so this park comes back after the editor.
        GameController.Instance.saveGame(kept, false);
        // No birds before the editor's park.
        Assert.Empty(Object.FindObjectsOfType<Bird>());
        GameSession.OpenScenarioEditor();
        GameSession.Frames(2);
        var spawner = Object.FindObjectOfType<BirdFlockSpawner>();
        var birds = Object.FindObjectsOfType<Bird>();
        // At least one flock's minimum and at most four flocks' maximum.
        Assert.InRange(birds.Length, spawner.minBirdsPerFlock, 4 * spawner.maxBirdsPerFlock);
        var origins = birds.Select(b => b.transform.position).ToList();
        GameSession.Frames(120);
        // Every bird has moved from where it started.
        Assert.All(birds, b => Assert.NotEqual(origins[System.Array.IndexOf(birds, b)], b.transform.position));
        // J45 out of the rain a bird chirps now and then: a sound of a name, as the game names its events
        Fabric.EventManager.Posted Heard(Bird b) => Fabric.EventManager.Instance.GetLastPosted(b.gameObject);
        // Up to 4000 frames for a chirp.
        GameSession.Frames(4000, () => birds.Any(b => Heard(b)?.eventName == b.chirpSound.name));
        // The chirp check holds only out of the rain.
        Assert.False(GameController.Instance.park.weatherController.IsRaining);
        Assert.Contains(birds, b => Heard(b)?.eventName == b.chirpSound.name);
        // No heard bird posts the unset event name.
        Assert.All(birds.Where(b => Heard(b) != null), b => Assert.NotEqual("_UnSet_", Heard(b).eventName));
        park = GameSession.ContinueFromTitle(kept);
        GameSession.Frames(1); // the loaded guests drawn once: a head looks around only while its person is seen

        var guest = park.getGuests()[0];
        // Head look is turned on, then something to look at is placed 2 units ahead of his head.
        guest.startHeadLook();
        var thing = new GameObject("Interesting");
        thing.transform.position = guest.head.transform.position + guest.transform.forward * 2f;
        thing.AddComponent<VisuallyInterestingObject>().value = 1f;
        try
        {
            int layer = guest.animator.GetLayerIndex("Head Layer");
            // Up to 60 frames for the head layer's weight to pass one half.
            GameSession.Frames(60, () => guest.animator.GetLayerWeight(layer) > 0.5f);
            Assert.True(guest.animator.GetLayerWeight(layer) > 0.5f);
        }
        finally
        {
            // Stopped and removed even when the assert fails.
            guest.stopHeadLook();
            Object.Destroy(thing);
        }
    }

    // J44 tutorial hints: a scenery builder shows how to rotate, raise and snap its object; closing it brings back the hints before
    [Fact]
    public void TutorialHintsShowWhileABuilderIsOpen()
    {
        Assert.NotNull(GameSession.Park);
        // The texts of all tutorial entries under the windows controller.
        Func<string[]> hints = () => UIWindowsController.Instance.GetComponentsInChildren<TutorialEntry>().Select(e => e.GetComponentInChildren<Text>().text).ToArray();
        // The hints shown before the builder, for comparison after closing it.
        var before = hints();
        var builder = GameSession.Pick(AssetManager.Instance.getDecoObjects().First(d => d.isAvailable()));
        // Two frames for the builder's hints to appear.
        GameSession.Frames(2);
        // Exactly the builder's three hints, in order, with no other hint alongside.
        Assert.Equal(new[] { "Press R to rotate the object.", "Hold LeftShift and move the mouse up or down to change the height.", "Hold LeftControl to snap the object to the grid." }, hints());
        GameSession.CloseTool(builder);
        GameSession.Frames(1);
        Assert.Equal(before, hints());
        var water = GameSession.OpenTool<WaterTools>("Landscape"); // a tool window's own hint
        Assert.Contains("Right click on water to remove it.", hints());
        GameSession.CloseTool(water);
        Assert.Equal(before, hints());
    }
}
