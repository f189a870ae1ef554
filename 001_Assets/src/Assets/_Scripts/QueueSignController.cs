/*
 * Keeps a path sign at the end of a queue showing the state of one attraction. Awake stops the
 * player from editing the child PathTextSign's text or colors. setAttraction stores the attraction
 * and subscribes to its name, state and condition events, and each of those events, like Start,
 * redraws the text through updateSignText. OnDestroy unsubscribes from the stored attraction, so
 * setAttraction must have run before this object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using Parkitect.UI;

public class QueueSignController : MonoBehaviour
{
    private PathTextSign pathTextSign;
    private Attraction attraction;

    private void Awake()
    {
        pathTextSign = GetComponentInChildren<PathTextSign>();
        // The attraction drives the sign's text and color, so player edits are switched off.
        pathTextSign.canChangeText = false;
        var customColors = pathTextSign.GetComponent<CustomColors>();
        if (customColors != null)
        {
            customColors.canDrawColor = false;
        }
    }

    private void Start()
    {
        updateSignText();
    }

    private void OnDestroy()
    {
        attraction.OnCustomizedNameChanged -= updateSignText;
        attraction.OnStateChanged -= onAttractionStateChanged;
        attraction.OnConditionChanged -= updateSignText;
    }

    public void setAttraction(Attraction attraction)
    {
        this.attraction = attraction;

        attraction.OnCustomizedNameChanged += updateSignText;
        attraction.OnStateChanged += onAttractionStateChanged;
        attraction.OnConditionChanged += updateSignText;
    }

    private void onAttractionStateChanged(Attraction.State previousState)
    {
        updateSignText();
    }

    /// <summary>
    /// The checks run in priority order, so a broken attraction reads Broken even while testing or
    /// closed. Only when none of them applies does the sign show the custom name in white. Nothing
    /// happens before setAttraction.
    /// </summary>
    private void updateSignText()
    {
        if (attraction == null)
        {
            return;
        }

        if (attraction.isBroken())
        {
            pathTextSign.setTextColor(ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad);
            pathTextSign.setText(I18N.GetString("Broken"));
            return;
        }
        if (attraction.state == Attraction.State.TESTING)
        {
            pathTextSign.setTextColor(ScriptableSingleton<UIAssetManager>.Instance.colorStatusAttention);
            pathTextSign.setText(I18N.GetString("Testing"));
            return;
        }
        if (attraction.state == Attraction.State.CLOSED)
        {
            pathTextSign.setTextColor(ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad);
            pathTextSign.setText(I18N.GetString("Closed"));
            return;
        }

        pathTextSign.setText(attraction.getCustomizedName());
        pathTextSign.setTextColor(Color.white);
    }
}
