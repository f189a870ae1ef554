/*
 * One row in the research tab, bound to a single ResearchTeam. Its dropdown and budget slider
 * change the team's aim and budget directly. The labels are refreshed when the team raises
 * onStatusUpdated, while the progress bar is read again every frame. Firing the team first asks
 * for confirmation and then removes the team from the research controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Parkitect.UI;
using UnityEngine.UI;

public class ResearchTeamEntry : UIListPanelEntry<ResearchTeam>
{
    [SerializeField] private Text statusLabel;
    [SerializeField] private Text budgetLabel;
    [SerializeField] private Text currentResearchLabel;
    [SerializeField] private Text nameLabel;
    [SerializeField] private Slider progressSlider;
    [SerializeField] private Slider budgetSlider;
    [SerializeField] private Dropdown researchAimDropdown;
    [SerializeField] private Text hiredSinceLabel;
    [SerializeField] private Text lastCompleted;
    [SerializeField] private Button fireButton;

    private int researchIndex;

    void Awake()
    {
        List<string> categories = new List<string>();
        // The options follow getCategories order, so the option index equals the category index
        // used by researchIndex and changeAim.
        foreach (ResearchCategory category in GameController.Instance.park.scenario.research.getCategories())
        {
            categories.Add(category.name);
        }
        researchAimDropdown.AddOptions(categories);

        budgetSlider.maxValue = 2000;
        budgetSlider.minValue = 0;
    }

    public override void setObject(ResearchTeam team)
    {
        base.setObject(team);

        // Stores the team's category as a dropdown index, which updateFields then applies to the
        // dropdown.
        researchIndex = GameController.Instance.park.scenario.research.getCategories().IndexOf(team.category);

        updateFields();

        // The handler is removed in OnDestroy, so the team does not keep calling a destroyed row.
        team.onStatusUpdated += updateFields;
    }

    void OnDestroy()
    {
        getObject().onStatusUpdated -= updateFields;
    }

    void Update()
    {
        updateProgress();
    }

    /// <summary>
    /// The index must be valid for getCategories; it comes from the dropdown built in Awake, so the
    /// two lists match.
    /// </summary>
    public void changeAim(int index)
    {
        ResearchCategory researchCategory = GameController.Instance.park.scenario.research.getCategories()[index];
        getObject().setCategory(researchCategory.categoryType);
        researchIndex = index;
    }

    public void budgetChanged(float budget)
    {
        // A call that arrives before a team is bound does nothing, which avoids reading a null
        // team.
        if (getObject() == null)
            return;

        getObject().setBudget(budget);
        budgetLabel.text = TextUtility.formatMoney(budget);
    }

    public void fire()
    {
        // removeTeam runs only if the player confirms in the bubble anchored at the fire button.
        ConfirmationBubble.launch(fireButton.transform as RectTransform, removeTeam);
    }

    private void removeTeam()
    {
        GameController.Instance.park.scenario.research.removeTeam(getObject());
    }

    private void updateProgress()
    {
        progressSlider.value = getObject().getProgress();
    }

    private void updateFields()
    {
        // A dash stands in for a current or last research item that is missing.
        currentResearchLabel.text = getObject().researchItem == null ? "-" : getObject().researchItem.name;
        lastCompleted.text = getObject().previousResearchItem == null ? "-" : getObject().previousResearchItem.name;
        hiredSinceLabel.text = TextUtility.formatDate(getObject().hiredTime);
        researchAimDropdown.value = researchIndex;
        statusLabel.text = getObject().getStatus();
        nameLabel.text = "<b>" + getObject().getName() + "</b>";
        budgetLabel.text = TextUtility.formatMoney(getObject().getBudget());
        budgetSlider.value = getObject().getBudget();
    }
}
