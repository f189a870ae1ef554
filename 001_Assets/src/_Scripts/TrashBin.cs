/*
 * Models a path trash bin whose Contents grow as trash is added and drop to zero when it is
 * emptied or vandalized. Each real change of Contents refreshes a fill marker with a fly swarm and
 * raises OnContentsChanged. timesEmptied and totalCollectedVolume keep running totals and are
 * saved outside blueprints and scenarios. reservedForEmptying is a flag that empty clears.
 */
using Parkitect.UI;
using UnityEngine;

public class TrashBin : PathAttachment
{
    /// <summary>
    /// Capacity, in the same units as trash volume; isFull, the fill percentage and the emptying
    /// threshold are all measured against it.
    /// </summary>
    public float volume = 1.0f;

    public bool reservedForEmptying { get; set; }

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int timesEmptied { get; private set; }

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public float totalCollectedVolume { get; private set; }
    
    /// <summary>
    /// The fraction of capacity at which the bin needs emptying; with volume 1 that is Contents of
    /// 0.8.
    /// </summary>
    public const float contentPercentageThresholdNeedsEmptying = 0.8f;

    private GameObject fillStateDisplay;
    private int currentFillStateDisplayValue = 0;

    private float _contents;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    public float Contents
    {
        get
        {
            return _contents;
        }
        set
        {
            // Setting the same value does nothing, so the display and listeners see only real
            // changes.
            if (_contents != value)
            {
                _contents = value;
                updateFillStateDisplay();

                if (OnContentsChanged != null)
                {
                    OnContentsChanged();
                }
            }
        }
    }

    public delegate void OnContentsChangedHandler();
    public event OnContentsChangedHandler OnContentsChanged;

    /// <summary>
    /// Contents is not capped at volume, so an overfull bin can exceed it, and getFillPercentage
    /// can go above 1.
    /// </summary>
    public void addTrash(Trash trash)
    {
        totalCollectedVolume += trash.volume;
        Contents += trash.volume;
    }

    public bool isFull()
    {
        return Contents >= volume;
    }

    public float getFillPercentage()
    {
        return Contents / volume;
    }

    public bool requiresEmptying()
    {
        return Contents >= volume * contentPercentageThresholdNeedsEmptying;
    }

    /// <summary>
    /// Returns the amount removed. The counter goes up even when the bin was already empty.
    /// </summary>
    public float empty()
    {
        reservedForEmptying = false;
        float returnedContents = Contents;

        timesEmptied ++;
        Contents = 0;

        return returnedContents;
    }

    private FlySwarm flies;

    private void updateFillStateDisplay()
    {
        // The marker has two states: 0 below the emptying threshold and 1 at or above it. State 1
        // uses the first entry of fillStateGOs, and objects are rebuilt only when the state
        // changes.
        var fillStateGOs = ScriptableSingleton<AssetManager>.Instance.trashBinFillStateGOs;

        int displayValue = 0;

        if (requiresEmptying())
        {
            displayValue = 1;
        }

        if (displayValue != currentFillStateDisplayValue)
        {
            currentFillStateDisplayValue = displayValue;

            if (fillStateDisplay != null)
            {
                Destroy(fillStateDisplay);
            }

            if (displayValue > 0)
            {
                fillStateDisplay = Instantiate(fillStateGOs[displayValue - 1]);
                fillStateDisplay.transform.parent = transform;
                fillStateDisplay.transform.localPosition = Vector3.zero;
                fillStateDisplay.transform.localRotation = Quaternion.identity;

                if (flies == null)
                {
                    flies = Instantiate(ScriptableSingleton<AssetManager>.Instance.flySwarmGO);
                    // The swarm is created once, 0.4 above the bin, and is not parented to it, so
                    // onKill removes it separately.
                    flies.transform.position = transform.position + Vector3.up * .4f;
                }
            }
            else
            {
                if (flies != null)
                {
                    flies.Kill();
                    flies = null;
                }
            }
        }
    }

    public override void vandalize()
    {
        base.vandalize();  

        // Vandalism dumps the contents, which clears the marker without counting as an emptying.
        Contents = 0;
    }

    protected override void onKill()
    {
        base.onKill();
        
        if (flies != null)
        {
            flies.Kill();
        }
    }
    
    public override void onOpenInfoWindow()
    {
        var window = UIWindowsController.Instance.spawnWindowFromPrefab<TrashBinInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.trashBinInfoWindowGO, this);
        window.setObject(this);
        var parentWindowSettings = window.GetComponentInParent<UIWindowSettings>();
        if (parentWindowSettings != null)
        {
            // The window title becomes this bin's name when a UIWindowSettings is found above the
            // window.
            parentWindowSettings.title = getName();
        }
    }
    
    public virtual void drawDebugUI()
    {
        GUILayout.BeginArea(new Rect(Screen.width - 200, 0, 200, Screen.height));
        Global.DEBUG_UI_SCROLLPOSITION = GUILayout.BeginScrollView(Global.DEBUG_UI_SCROLLPOSITION);
        GUILayout.Label(getReferenceName());
        GUILayout.Label("Contents: " + Contents);
        // The slider writes Contents directly, over the range 0 to 1, going through the setter's
        // display update and event.
        Contents = GUILayout.HorizontalSlider(Contents, 0, 1f);
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
