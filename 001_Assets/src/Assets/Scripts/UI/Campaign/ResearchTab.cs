/*
 * Lets the player hire research teams and manages the list of current teams. The category dropdown
 * and the budget slider set the new team's aim and budget. The team list is rebuilt from the
 * research controller whenever it reports a change, but only while the tab is enabled.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class ResearchTab : MonoBehaviour
{
    [SerializeField] private RectTransform content;
    [SerializeField] private ResearchTeamEntry researchTeamEntryGO;
    [SerializeField] private Slider budgetSlider;
    [SerializeField] private Text budgetLabel;
    [SerializeField] private Dropdown categoriesDropdown;
    [SerializeField] private Button hireButton;

    private ResearchController researchController;

    void Awake()
    {
        researchController = GameController.Instance.park.scenario.research;

        // Names are added in the order getCategories returns them, so a dropdown index maps
        // straight back to that list in addTeam.
        List<string> categories = new List<string>();
        foreach (ResearchCategory category in researchController.getCategories())
        {
            categories.Add(category.name);
        }
        categoriesDropdown.AddOptions(categories);

        budgetSlider.minValue = 0;
        budgetSlider.maxValue = 2000;
        // Half of the 0 to 2000 range sets a default budget of 1000.
        budgetSlider.normalizedValue = 0.5f;
    }

    void OnEnable()
    {
        // The list is rebuilt once on enable, because team changes made while the tab was hidden
        // were not heard.
        refreshTeams();

        researchController.onTeamsChanged += refreshTeams;
    }

    void OnDisable()
    {
        // Unsubscribing here, the pair of the OnEnable subscription, keeps a hidden tab from
        // rebuilding and stops a destroyed tab from being called.
        researchController.onTeamsChanged -= refreshTeams;
    }

    public void addTeam()
    {
        ResearchCategory category = researchController.getCategories()[categoriesDropdown.value];
        researchController.addNewTeam(category.categoryType, budgetSlider.value);
    }

    public void budgetChanged(float value)
    {
        budgetLabel.text = TextUtility.formatMoney(value);
    }

    /// <summary>
    /// Throws away every team row and builds a new row for each team. It then updates the hire
    /// button to match the controller's team limit.
    /// </summary>
    private void refreshTeams()
    {
        foreach (ResearchTeamEntry researchObj in content.GetComponentsInChildren<ResearchTeamEntry>())
        {
            GameObject.Destroy(researchObj.gameObject);
        }

        foreach (ResearchTeam team in researchController.getTeams())
        {
            ResearchTeamEntry researchTeamEntry = GameObject.Instantiate(researchTeamEntryGO);
            researchTeamEntry.setObject(team);
            researchTeamEntry.transform.SetParent(content, false);
        }

        //zebra stripes are failing to update sometimes, but this fixes it
        content.GetComponent<ZebraStripes>().updateStripes();

        if (researchController.canAddNewTeam)
        {
            hireButton.interactable = true;
            UITooltip tooltip = hireButton.gameObject.GetComponent<UITooltip>();
            Destroy(tooltip);
        }
        else
        {
            hireButton.interactable = false;
            // While hiring is blocked, the tooltip tells the player the team limit, using the
            // singular or plural text for maxTeamCount.
            UITooltip tooltip = hireButton.gameObject.AddComponent<UITooltip>();
            tooltip.text = I18N.GetPluralString("You can only hire {0} team.", "You can only hire {0} teams.", researchController.maxTeamCount);
        }
    }
}
