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
		foreach (GameObject section in sections)
		{
			Object.Destroy(section);
		}
		for (int i = 0; i < height - baseHeight - 1; i++)
		{
			GameObject gameObject = Object.Instantiate(midSectionsGOs[i % midSectionsGOs.Length]);
			gameObject.transform.parent = base.transform;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localPosition = new Vector3(0f, baseHeight + i);
			sections.Add(gameObject);
		}
		GameObject gameObject2 = Object.Instantiate(topSectionGO);
		gameObject2.transform.parent = base.transform;
		gameObject2.transform.localRotation = Quaternion.identity;
		gameObject2.transform.localPosition = new Vector3(0f, height - 1);
		sections.Add(gameObject2);
		Bounds bounds = towerBoundingBox.bounds;
		Vector3 max = bounds.max;
		bounds.max = new Vector3(max.x, (float)height + additionalTopSectionHeight, max.z);
		towerBoundingBox.setBounds(bounds);
		CustomColorsAbstract component = GetComponent<CustomColorsAbstract>();
		if (component != null)
		{
			component.apply();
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
		if (height > this.height)
		{
			Bounds bounds = towerBoundingBox.bounds;
			Vector3 max = bounds.max;
			bounds.max = new Vector3(max.x, (float)height + additionalTopSectionHeight, max.z);
			bounds.center += base.transform.position;
			List<GameObject> result = new List<GameObject>();
			Collisions.Instance.getColliding(result, bounds, collidesWith);
			for (int i = 0; i < result.Count; i++)
			{
				if (!result[i].transform.IsChildOf(base.transform))
				{
					ErrorMessageController.showErrorMessage(I18N.GetString("There's not enough space for raising this tower any higher."));
					return;
				}
			}
		}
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
			Object.Destroy(heightHandle.gameObject);
		}
	}
}
