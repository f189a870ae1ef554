/*
 * Drives the path-building panel through three path modes: plain path, employee path and queue.
 * The mode picks the prefab to build and the style list shown. Switching mode goes through one of
 * the toggle methods. Each sets the mode, prefab and built object, then rebuilds the style list
 * through loadPathTypes. That rebuild creates one toggle entry per style in the panel's
 * ToggleGroup, selects the first and records its identifier in pathStyleID. instantiateNewBlock
 * later copies that identifier onto each new block, plus the picker's colors where the block has
 * custom colors. The color picker is shown and applied only in queue mode.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class PathBuilder : ConnectedBlockBuilder
{
	public PathStyleEntry pathStyleEntryGO;
	public Toggle[] pathTypeToggles;
	public UIColorPickerButton colorPickerButton;
	public RectTransform pathStyleContentPanel;
	public Color[] queueColors;
	public Material customColorsMaskedDiffuseUnlitMaterial;

	/// <summary>
	/// Current mode; loadPathTypes reads it to choose the style container, and
	/// setPathStyleCustomColors reads it to decide whether colors apply.
	/// </summary>
	private PathType pathType = PathType.PATH;

	/// <summary>
	/// Identifier of the selected style, set to the first entry when the list is rebuilt and then
	/// to whichever entry is switched on; copied onto each new Path.
	/// </summary>
	private string pathStyleID;

	protected override void Awake()
    {
		base.Awake();

		togglePath(true);
		loadPathTypes();
		colorPickerButton.setColorSlots(queueColors);
		colorPickerButton.OnColorsChanged += onColorsChangedHandler;
	}

	void loadPathTypes()
	{
		colorPickerButton.gameObject.SetActive(pathType == PathType.QUEUE);
		
		//first clear content panel before filling it with path styles
		for(int i = pathStyleContentPanel.childCount-1; i >= 0; i--)
		{
			// Runs backwards and detaches each child before Destroy, which Unity defers to frame
			// end; without SetParent(null) the old entries would still be children when
			// setPathStyleCustomColors walks the panel below.
			Transform child = pathStyleContentPanel.GetChild(i);
			child.SetParent(null);
			Destroy(child.gameObject);
		}
		
		PathStyleContainer pathStyleContainer = AssetManager.Instance.pathStyles;
		if (pathType == PathType.EMPLOYEE_PATH)
		{
			pathStyleContainer = AssetManager.Instance.employeePathStyles;
		}
		else if (pathType == PathType.QUEUE)
		{
			pathStyleContainer = AssetManager.Instance.queueStyles;
		}

		int index = 0;
        foreach (PathStyle pathStyle in pathStyleContainer.getPathStyles())
        {
	        addPathStyleEntry(pathStyle, index);
	        index++;
        }
        
        setPathStyleCustomColors();
        setToggleColors();
		instantiateGhost();
	}

	void onColorsChangedHandler(Color[] newColors)
	{
		setPathStyleCustomColors();	
	}
	
	void setPathStyleCustomColors()
	{
		if (pathType != PathType.QUEUE)
		{
			return;
		}
		
		foreach(Transform child in pathStyleContentPanel)
		{
			PathStyleEntry pathStyleEntry = child.GetComponent<PathStyleEntry>();
			pathStyleEntry.applyCustomColors(queueColors, customColorsMaskedDiffuseUnlitMaterial);
		}
	}
	
	public void togglePath(bool enabled)
	{
		// Only a true call acts, so switching a toggle off does not reload the list.
		if (enabled)
		{
			pathType = PathType.PATH;
			objectPrefab = Prefabs.Path;
			builtObjectGO = AssetManager.Instance.getPrefab(objectPrefab) as BuildableObject;

			loadPathTypes();
		}
	}

	public void toggleEmployeePath(bool enabled)
	{
		if (enabled)
		{
			pathType = PathType.EMPLOYEE_PATH;
			objectPrefab = Prefabs.EmployeePath;
			builtObjectGO = AssetManager.Instance.getPrefab(objectPrefab) as BuildableObject;

			loadPathTypes();
		}
	}

	public void toggleQueue(bool enabled)
	{
		if (enabled)
		{
			pathType = PathType.QUEUE;
			objectPrefab = Prefabs.Queue;
			builtObjectGO = AssetManager.Instance.getPrefab(objectPrefab) as BuildableObject;

			loadPathTypes();
		}
	}

	void setToggleColors()
	{
		foreach (Toggle typeToggle in pathTypeToggles)
		{
			ColorBlock colorBlock = typeToggle.colors;
			Color newColor = colorBlock.normalColor;
			if (typeToggle.isOn)
			{
				newColor.a = 0.7f;
			}
			else
			{
				newColor.a = 0.5f;
			}
			
			colorBlock.normalColor = newColor;
			typeToggle.colors = colorBlock;
		}
	}

	PathStyleEntry addPathStyleEntry(PathStyle pathType, int index)
	{
		PathStyleEntry newPathTypeEntry = Instantiate(pathStyleEntryGO);
		newPathTypeEntry.setPathType(pathType);
		Toggle toggle = newPathTypeEntry.GetComponent<Toggle>();
		toggle.group = pathStyleContentPanel.GetComponent<ToggleGroup>();
		// The first entry starts on and sets pathStyleID directly, because the listener added
		// below is not attached yet and would not see this change.
		if (index == 0)
		{
			toggle.isOn = true;
			pathStyleID = pathType.identifier;
		}
		
		toggle.onValueChanged.AddListener(delegate(bool selected)
		{
			if (selected)
			{
				pathStyleID = pathType.identifier;
			}
		});
	
		newPathTypeEntry.GetComponent<RectTransform>().SetParent(pathStyleContentPanel, false);
		return newPathTypeEntry;
	}

	protected override ConnectedBlock instantiateNewBlock(Vector3 position, bool slope, Vector3 slopeDirection)
	{
		Path path = base.instantiateNewBlock(position, slope, slopeDirection) as Path;
		path.pathStyleID = pathStyleID;

		CustomColors customColors = path.GetComponent<CustomColors>();
		if (customColors != null)
		{
			Color[] customColorsAssignedToPath = customColors.getColors();
			// Copies colors index by index up to the shorter array; e.g. a path with 3 slots and 2
			// picker colors keeps its own third color.
			for (int i = 0; i < customColorsAssignedToPath.Length && i < colorPickerButton.colors.Length; i++)
			{
				customColorsAssignedToPath[i] = colorPickerButton.colors[i];
			}
		}

		return path;
	}
	
	private enum PathType
	{
		PATH,
		EMPLOYEE_PATH,
		QUEUE,
	}
}
