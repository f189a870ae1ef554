/*
 * Tab for market research campaigns. research is a template that is never started; it supplies the
 * runtime list and the cost and reach of the chosen runtime. Start creates a separate
 * runningResearch with that runtime and hands it to the campaign runner, disabling the button.
 * When the runner reports a finished MarketResearchCampaign, its results fill seven graphs and the
 * thoughts list, and the button becomes available again. Weekly ticks refresh the countdown and
 * the time since the last results.
 */
using Parkitect.UI;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class MarketResearchTab : MonoBehaviour {
  [SerializeField]
  private RectTransform resultsPanel;
  [SerializeField]
  private Dropdown runtimeDropdown;
  [SerializeField]
  private Text reachLabel;
  [SerializeField]
  private Text costsLabel;
  [SerializeField]
  private Text nextResultsInLabel;
  [SerializeField]
  private Text lastResearchLabel;
  [SerializeField]
  private Text populationLabel;
  [SerializeField]
  private Button startButton;
  [SerializeField]
  private Text startButtonText;
  private GameController gameController;

  [SerializeField]
  private GraphController satisfactionGraph;
  [SerializeField]
  private GraphController pricesGraph;
  [SerializeField]
  private GraphController cleanlinessGraph;
  [SerializeField]
  private GraphController intensityPreferenceGraph;
  [SerializeField]
  private GraphController hungerGraph;
  [SerializeField]
  private GraphController thirstGraph;
  [SerializeField]
  private GraphController vandalismGraph;
  [SerializeField]
  private ThoughtsController thoughtsController;

  /// <summary>
  /// Template used only for runtime choice, cost and reach.
  /// </summary>
  private MarketResearchCampaign research;
  /// <summary>
  /// Null when nothing is running. Awake picks up a research campaign already in progress, so the
  /// button stays disabled.
  /// </summary>
  private MarketResearchCampaign runningResearch;

  public void Awake() {
    gameController = GameController.Instance;
    runningResearch =
        gameController.park.campaignRunner.runningCampaigns.OfType<MarketResearchCampaign>().FirstOrDefault();
    research = new MarketResearchCampaign();
  }

  private void OnEnable() {
    runtimeDropdown.ClearOptions();
    // Items follow the order of getRuntimes, so a dropdown index maps directly to a runtime.
    runtimeDropdown.AddOptions(research.getRuntimes().Select(TextUtility.formatTimespan).ToList());
    runtimeDropdown.value = 0;
    // Called explicitly because setting the dropdown to an unchanged value fires no change event,
    // and the template must use the first runtime.
    onRuntimeSelected(0);

    if (gameController.park.lastMarketResearchResults != null) {
      refreshResearchResults(gameController.park.lastMarketResearchResults);
    }

    refreshStartButton();
    refreshResearchInfoLabels();
    // Runs after refreshResearchResults and overwrites lastResearchLabel, replacing its date with
    // the time elapsed since then.
    refreshTimeLabels();
    EventManager.Instance.OnWeekChanged += onWeekChanged;
    gameController.park.campaignRunner.OnCampaignEnd += onCampaignEnd;
  }

  private void OnDisable() {
    EventManager.Instance.OnWeekChanged -= onWeekChanged;
    gameController.park.campaignRunner.OnCampaignEnd -= onCampaignEnd;
  }

  private void onWeekChanged(int newWeek) {
    refreshTimeLabels();
  }

  public void onStart() {
    // A new campaign copies the runtime, so later dropdown changes only affect the template.
    runningResearch = new MarketResearchCampaign();
    runningResearch.setRunTime(research.runTime);
    gameController.park.campaignRunner.startCampaign(runningResearch);

    refreshTimeLabels();
    refreshStartButton();
  }

  public void onRuntimeSelected(int index) {
    research.setRunTime(research.getRuntimes()[index]);
    refreshResearchInfoLabels();
  }

  private void onCampaignEnd(AbstractCampaign campaign) {
    // End events from other campaign types are ignored.
    MarketResearchCampaign marketResearchCampaign = campaign as MarketResearchCampaign;
    if (marketResearchCampaign != null) {
      refreshResearchResults(marketResearchCampaign.results);

      runningResearch = null;
      refreshStartButton();
      refreshResearchInfoLabels();
      refreshTimeLabels();
    }
  }

  private void refreshResearchResults(MarketResearchCampaign.ResearchResults results) {
    resultsPanel.gameObject.SetActive(true);

    lastResearchLabel.text = TextUtility.formatDate(results.researchedAt);
    populationLabel.text = results.population.ToString();

    satisfactionGraph.setSource(results.overallSatisfaction);
    pricesGraph.setSource(results.priceSatisfaction);
    cleanlinessGraph.setSource(results.cleanlinessSatisfaction);
    intensityPreferenceGraph.setSource(results.intensityDistribution);
    hungerGraph.setSource(results.hunger);
    thirstGraph.setSource(results.thirst);
    vandalismGraph.setSource(results.vandalism);

    thoughtsController.setThoughts(results.thoughts);
  }

  private void refreshTimeLabels() {
    if (runningResearch != null) {
      // Remaining time is runTime minus runningFor: runTime 10 with runningFor 3 shows a span of
      // 7.
      nextResultsInLabel.text = TextUtility.formatTimespan((runningResearch.runTime - runningResearch.runningFor));
    } else {
      nextResultsInLabel.text = "-";
    }

    if (gameController.park.lastMarketResearchResults != null) {
      // Time elapsed since the last results, measured against the current park time.
      lastResearchLabel.text = TextUtility.formatTimespan(ParkInfo.ParkTime - gameController.park.lastMarketResearchResults.researchedAt);
    } else {
      lastResearchLabel.text = "-";
    }
  }

  private void refreshStartButton() {
    if (runningResearch != null) {
      startButton.interactable = false;
      startButtonText.text = I18N.GetString("Researching...");
    } else {
      startButton.interactable = true;
      startButtonText.text = I18N.GetString("Start");
    }
  }

  private void refreshResearchInfoLabels() {
    costsLabel.text = TextUtility.formatMoney(research.getCost());
    // Reach is shown as a percentage with no decimals.
    reachLabel.text = TextUtility.formatPercentage(research.reach(), 0);
  }
}
