/*
 * Builds a vertical tower ride out of stacked mid sections topped by a top section, with the
 * height set in whole units. Changing the height rebuilds the sections and stretches the tower's
 * bounding box. Raising the tower is refused when another object lies inside the taller box. While
 * the ride is being edited, a height handle is created and linked to the tower.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public abstract class TowerRide : FlatRide
{
	[SerializeField]
	protected Transform car;

	[SerializeField]
	private GameObject topSectionGO;

	[SerializeField]
	private GameObject[] midSectionsGOs;

	[SerializeField]
	private float additionalTopSectionHeight;

	[SerializeField]
	private BoundingBox towerBoundingBox;

	private TowerRideHeightHandle heightHandle;

	[SerializeField]
	protected int baseHeight = 2;

	[SerializeField]
	private int minHeight = 3;

	[SerializeField]
	private int maxHeight = 50;

	public FabricEvent buildSection = new FabricEvent
	{
		name = "BuildTower"
	};

	public FabricEvent destroySection = new FabricEvent
	{
		name = "DestroyTower"
	};

	[System.NonSerialized]
	[Serialized]
	private int height = 3;

	private List<GameObject> sections = new List<GameObject>();

	protected override void Awake()
	{
		// The car is reparented to the tower and zeroed before the base Awake runs.
		car.parent = base.transform;
		car.localPosition = Vector3.zero;
		car.localRotation = Quaternion.identity;
		base.Awake();
	}

	public override void Initialize()
	{
		base.Initialize();
		spawnSections();
	}

	protected void spawnSections()
	{
		// Previously spawned sections are destroyed before the stack is rebuilt.
		foreach (GameObject section in sections)
		{
			Object.Destroy(section);
		}
		// For height 5 and baseHeight 2, two mid sections sit at y 2 and 3 and the top section at
		// y 4; mid prefabs are used in turn.
		for (int i = 0; i < height - baseHeight - 1; i++)
		{
			GameObject midSection = Object.Instantiate(midSectionsGOs[i % midSectionsGOs.Length]);
			midSection.transform.parent = base.transform;
			midSection.transform.localRotation = Quaternion.identity;
			midSection.transform.localPosition = new Vector3(0f, baseHeight + i);
			sections.Add(midSection);
		}
		GameObject topSection = Object.Instantiate(topSectionGO);
		topSection.transform.parent = base.transform;
		topSection.transform.localRotation = Quaternion.identity;
		topSection.transform.localPosition = new Vector3(0f, height - 1);
		sections.Add(topSection);
		Bounds bounds = towerBoundingBox.bounds;
		Vector3 max = bounds.max;
		// The box top becomes height plus additionalTopSectionHeight.
		bounds.max = new Vector3(max.x, (float)height + additionalTopSectionHeight, max.z);
		towerBoundingBox.setBounds(bounds);
		CustomColorsAbstract customColors = GetComponent<CustomColorsAbstract>();
		if (customColors != null)
		{
			customColors.apply();
		}
	}

	public int getMinHeight()
	{
		return minHeight;
	}

	public int getHeight()
	{
		return height;
	}

	public Vector3 getTop()
	{
		return base.transform.position + Vector3.up * getHeight();
	}

	public virtual void setHeight(int height)
	{
		// The collision check runs only when raising; lowering always proceeds.
		if (height > this.height)
		{
			Bounds bounds = towerBoundingBox.bounds;
			Vector3 max = bounds.max;
			bounds.max = new Vector3(max.x, (float)height + additionalTopSectionHeight, max.z);
			// The box is moved to world space by offsetting its centre by the tower position.
			bounds.center += base.transform.position;
			List<GameObject> result = new List<GameObject>();
			Collisions.Instance.getColliding(result, bounds, collidesWith);
			for (int i = 0; i < result.Count; i++)
			{
				// Any colliding object that is not part of this tower cancels the change.
				if (!result[i].transform.IsChildOf(base.transform))
				{
					ErrorMessageController.showErrorMessage(I18N.GetString("There's not enough space for raising this tower any higher."));
					return;
				}
			}
		}
		// Clamped to the min and max heights: 60 becomes 50 and 1 becomes 3 with the defaults.
		this.height = Mathf.Min(maxHeight, Mathf.Max(minHeight, height));
		spawnSections();
	}

	public override void onStartEditing()
	{
		base.onStartEditing();
		heightHandle = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.towerRideHeightHandleGO);
		heightHandle.setTowerRide(this);
	}

	public override void onStopEditing()
	{
		base.onStopEditing();
		if (heightHandle != null)
		{
			// The handle created in onStartEditing is destroyed when editing ends.
			Object.Destroy(heightHandle.gameObject);
		}
	}
}
