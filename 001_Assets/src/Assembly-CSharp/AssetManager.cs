/*
 * Acts as the game's central registry of loadable assets. Prefabs carrying a
 * SerializedMonoBehaviour and ReferenceableScriptableObject assets are stored by reference name,
 * and prefabs are also sorted into per-category lists; color correction filters and themes are
 * kept alongside them. OnEnable fills the registry from the serialized containers and the default
 * filters and themes. Later registerObject calls add or replace entries, tagging prefabs with
 * modContext whenever that field is set. Lookups turn a Prefabs or ScriptableObjectPrefab enum
 * value into a name and the name into the asset, falling back to deprecatedPrefabMapping for
 * renamed prefabs. onStartGame creates object pools and sorts the deco, shop and attraction lists,
 * so the sort covers only what is registered by then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Parkitect.UI;
using UnityEngine;

public class AssetManager : ScriptableSingleton<AssetManager>, IExtractString
{
	/// <summary>
	/// Keyed by reference name; registering again under the same name replaces the earlier prefab.
	/// </summary>
	[NonSerialized]
	private Dictionary<string, SerializedMonoBehaviour> serializeableMonoBehaviours = new Dictionary<string, SerializedMonoBehaviour>();
	/// <summary>
	/// Keyed by reference name, with the same replace-on-duplicate rule as the prefab map.
	/// </summary>
	[NonSerialized]
	private Dictionary<string, ReferenceableScriptableObject> referenceableScriptableObjects = new Dictionary<string, ReferenceableScriptableObject>();
	/// <summary>
	/// Filled in OnEnable from each prefab's position in serializablePrefabs, turning an enum value
	/// into the name used as a key in serializeableMonoBehaviours.
	/// </summary>
	[NonSerialized]
	private Dictionary<Prefabs, string> prefabNameAssoc = new Dictionary<Prefabs, string>(PrefabsComparer.Instance);
	[NonSerialized]
	private Dictionary<ScriptableObjectPrefab, string> scriptableObjectPrefabNameAssoc = new Dictionary<ScriptableObjectPrefab, string>(ScriptableObjectPrefabComparer.Instance);
	/// <summary>
	/// Has entries only for prefabs registered while modContext was set; base game prefabs have
	/// none.
	/// </summary>
	[NonSerialized]
	private Dictionary<string, ModManager.ModEntry> serializeableMonoBehaviourModAssoc = new Dictionary<string, ModManager.ModEntry>();
	/// <summary>
	/// Theme tag to theme; unlike prefabs, a duplicate tag is rejected rather than replaced.
	/// </summary>
	[NonSerialized]
	private Dictionary<string, ThemeContainer> themeTagThemeContainerAssoc = new Dictionary<string, ThemeContainer>();
	/// <summary>
	/// Category lists: a prefab is added to every list whose type it matches, so one object may
	/// appear in several.
	/// </summary>
	[NonSerialized]
	private List<BuildableObject> buildableObjects = new List<BuildableObject>();
	[NonSerialized]
	private List<Deco> decoObjects = new List<Deco>();
	[NonSerialized]
	private List<Structure> structureObjects = new List<Structure>();
	[NonSerialized]
	private List<Shop> shopObjects = new List<Shop>();
	[NonSerialized]
	private List<Attraction> attractionObjects = new List<Attraction>();
	[NonSerialized]
	private List<UtilityBuilding> utilityBuildingObjects = new List<UtilityBuilding>();
	[NonSerialized]
	private List<PathAttachment> pathAttachmentObjects = new List<PathAttachment>();
	[NonSerialized]
	private List<Product> productObjects = new List<Product>();
	/// <summary>
	/// Keeps registration order, which getThemes and extractString follow.
	/// </summary>
	[NonSerialized]
	private List<ThemeContainer> themes = new List<ThemeContainer>();
	/// <summary>
	/// The entry at index 0 is the fallback that getColorCorrectionFilter returns.
	/// </summary>
	[NonSerialized]
	private List<ColorCorrectionFilter> colorCorrectionFilters = new List<ColorCorrectionFilter>();
	public GameObject selectionCubeGO;
	public WireCube selectionOutlineGO;
	public GameObject vomitParticlesGO;
	public GameObject plopParticlesGO;
	public GameObject plopParticlesSmallGO;
	public GameObject footDustParticlesGO;
	public ParticleSystem drowningSplashesGO;
	public ParticleSystem drowningSplashdownGO;
	public ParticleSystem paintBlobsGO;
	public ParticleSystem zappedSmokeGO;
	public ParticleSystem lightningStrikeGO;
	public GameObject pathAttachmentRepairParticlesGO;
	public GameObject vomitFootprintGO;
	public GameObject coasterFrictionWheelsGO;
	public GameObject gridCellProjectorGO;
	public GameObject gridCellDiagonalProjectorGO;
	public TerrainQuad terrainQuadGO;
	public TerrainAreaHighlight terrainAreaHighlightGO;
	public TerrainAreaHighlightRectangle terrainAreaHighlightRectangleGO;
	public DeliveryPalette deliveryPaletteGO;
	public Item broomGO;
	public Item wrenchGO;
	public Item smartphoneGO;
	public GameObject tunnelFrameGO;
	public GameObject pathTunnelFrameGO;
	public GameObject glassPathTunnelFrameGO;
	public GameObject glassPathTunnelTransitionFrameGO;
	public GameObject glassPathTunnelEndCapGO;
	public TVImageController tvImageController;
	public WaterParticleEffect waterStormWaveGO;
	public WaterParticleEffect waterRainSplashGO;
	public Material waterMaterial;
	public Material waterEdgeMaterial;
	public RainController rainControllerGO;
	public ParticleSystem rainSheetsGO;
	public LightningBolt lightningBoltGO;
	public LightningImpact lightningImpactGO;
	public BodyPartsContainer maleGuestBodyparts;
	public BodyPartsContainer femaleGuestBodyparts;
	public Palette skinColorPalette;
	public PaletteGradient negativeToPositiveColorPalette;
	public GameObject handRailGO;
	public GameObject peopleFacePartsGO;
	public GameObject[] vomit;
	public InfoPip infoPipNoResources;
	public InfoPip infoPipNoConnection;
	public InfoPip infoPipBroken;
	public InfoPip infoPipJanitor;
	public InfoPip infoPipMechanic;
	public InfoPip infoPipSecurity;
	public InfoPip infoPipHauler;
	public InfoPip infoPipEntertainer;
	public Material dataViewMaterial;
	public Material trackedRideStatVisualizerMaterial;
	public Material diffuseMaterial;
	public Material cutTerrainHolesMaterial;
	public Material undergroundViewTerrainMaterial;
	public Material seeThroughMaterial;
	public Material tvImageMaterial;
	public Material tvImageBrokenMaterial;
	public BlueprintRenderer blueprintCameraGO;
	public GameObject builderSnapIndicatorGO;
	public BuilderHeightMarker builderHeightMarkerGO;
	public TrackedRideBuilder trackedRideBuilderGO;
	public AttractionRepairBox attractionRepairBoxGO;
	public TerrainGridProjector terrainGridProjectorGO;
	public TerrainGridBuilderProjector terrainGridBuilderProjectorGO;
	public BlockBuilder blockBuilderGO;
	public FenceBuilder fenceBuilderGO;
	public DecoBuilder decoBuilderGO;
	public StructureBuilder structureBuilderGO;
	public PathAttachmentBuilder pathAttachmentBuilderGO;
	public FlatRideBuilder flatRideBuilderGO;
	public UtilityBuildingBuilder utilityBuildingBuilderGO;
	public ParkEntranceBuilder parkEntranceBuilderGO;
	public GameObject[] trashBinFillStateGOs;
	public PathTileMapper pathTileMapper;
	public PathTileMapper queueTileMapper;
	public PathTileMapper tunnelTileMapper;
	public PathTileMapper glassTunnelTileMapper;
	public PathTileMapper platformTileMapper;
	public PathTileMapper transportSystemTileMapper;
	public PathStyleContainer pathStyles;
	public PathStyleContainer employeePathStyles;
	public PathStyleContainer queueStyles;
	public PathTextSign defaultQueueSignGO;
	public TerrainType[] terrainTypes;
	public RideFenceStyleContainer rideFenceStyles;
	public SpecialSegmentSettings[] specialSegments;
	public Fence parkFenceGO;
	public PersonPickUpTool personPickUpToolGO;
	public PreviewRenderer previewRendererGO;
	public RuntimeBatcher runtimeBatcherGO;
	public ParkScreenshotCamera parkScreenshotCameraGO;
	public BlueprintScreenshotCamera blueprintScreenshotCameraGO;
	public BlueprintBuilder blueprintBuilderGO;
	public BirdFlockSpawner birdSpawnerGO;
	public FlySwarm flySwarmGO;
	/// <summary>
	/// Registered in OnEnable in array order; the first becomes the fallback filter unless it is
	/// later replaced by identifier.
	/// </summary>
	public ColorCorrectionFilter[] defaultColorCorrectionFilters;
	public NameList forenamesMale;
	public NameList forenamesFemale;
	public NameList surnames;
	public SaveController saveControllerGo;
	public ExceptionWatcher exceptionWatcher;
	public DestructManager destructManagerGO;
	public TrashDump trashDumpGO;
	public DeliveriesPad deliveriesPadGo;
	public FadeTransitionBlackIn fadeTransitionBlackInGO;
	public FadeTransitionBlackOut fadeTransitionBlackOutGO;
	/// <summary>
	/// Registered in OnEnable in array order.
	/// </summary>
	[SerializeField]
	private ThemeContainer[] defaultThemes;
	public GameObject audioManager;
	[Header("Object references for mods")]
	public Material[] objectMaterials;
	public Entrance attractionEntranceGO;
    public Exit attractionExitGO;
    public GameObject rideFenceGO;
    public FlatRideEntranceExitBuilder flatRideEntranceExitBuilderGO;
    /// <summary>
    /// Entry order matters: OnEnable casts each entry's position to a Prefabs value, so reordering
    /// the array changes which name each enum value resolves to.
    /// </summary>
    [SerializeField]
	private GameObjectContainer serializablePrefabs;
	[SerializeField]
	private GameObjectContainer particleSystemPrefabs;
	/// <summary>
	/// Same position-to-enum rule for ScriptableObjectPrefab values, but counted over every entry,
	/// including null ones.
	/// </summary>
	[SerializeField]
	private ScriptableObjectContainer scriptableObjectPrefabs;
	/// <summary>
	/// Set by the caller before registerObject to tie the prefabs it registers to a mod; while
	/// null, registrations count as base game content.
	/// </summary>
	[NonSerialized]
	public ModManager.ModEntry modContext;
	/// <summary>
	/// Old prefab name to replacement name; getPrefab consults it only when a name isn't
	/// registered, and OnEnable first collapses chains so one lookup reaches the final name.
	/// </summary>
	[NonSerialized]
	private Dictionary<string, string> deprecatedPrefabMapping = new Dictionary<string, string>
	{
		{
			"RideEntrance",
			"AttractionEntrance"
		},
		{
			"RideExit",
			"AttractionExit"
		},
		{
			"StationEntrance",
			"AttractionEntrance"
		},
		{
			"StationExit",
			"AttractionExit"
		},
		{
			"HauntedMansionRide",
			"GhostMansionRide"
		},
		{
			"HauntedMansionRideCar",
			"GhostMansionRideCar"
		},
		{
			"RoofCastleFlat",
			"RoofGenericFlat"
		},
		{
			"WallCastleBottom2Nobrick",
			"WallGeneric"
		},
		{
			"WallCastleBottomBrick",
			"WallCastleMiddleBrick"
		},
		{
			"WallCastleBottomNobrick",
			"WallGeneric"
		},
		{
			"WallCastleCornerBottom2Nobrick",
			"WallGenericCorner"
		},
		{
			"WallCastleCornerBottomBrick",
			"WallCastleCornerMiddleBrick"
		},
		{
			"WallCastleCornerBottomNobrick",
			"WallGenericCorner"
		},
		{
			"WallCastleDoorBottom2Nobrick",
			"WallCastleDoorMiddleNobrick"
		},
		{
			"WallCastleDoorBottomBrick",
			"WallCastleDoorMiddleBrick"
		},
		{
			"WallCastleDoorBottomNobrick",
			"WallCastleDoorMiddleNobrick"
		},
		{
			"WallCastleRoundcornerBottom2Nobrick",
			"WallGenericCornerRound"
		},
		{
			"WallCastleRoundcornerBottomNobrick",
			"WallGenericCornerRound"
		},
		{
			"WallCastleWindowBottom2Nobrick",
			"WallCastleWindowMiddleNobrick"
		},
		{
			"WallCastleWindowBottomBrick",
			"WallCastleWindowMiddleBrick"
		},
		{
			"WallCastleWindowBottomNobrick",
			"WallCastleWindowMiddleNobrick"
		},
		{
			"WallCastleCornerMiddleNobrick",
			"WallGenericCorner"
		},
		{
			"WallCastleMiddleNobrick",
			"WallGeneric"
		},
		{
			"WallCastleRoundcornerMiddleNobrick",
			"WallGenericCornerRound"
		},
		{
			"RoofCastleFlatRoundcorner",
			"RoofGenericFlatRound"
		},
		{
			"RoofCastleFlatAnglecorner",
			"RoofGenericFlatCorner"
		},
		{
			"WallCastleCornerTopNobrick",
			"WallGenericCorner"
		},
		{
			"WallCastleCornerTopBrick",
			"WallCastleCornerMiddleBrick"
		},
		{
			"WallCastleDoorTopBrick",
			"WallCastleDoorMiddleBrick"
		},
		{
			"WallCastleDoorTopNobrick",
			"WallCastleDoorMiddleNobrick"
		},
		{
			"WallCastleRoundcornerTopNobrick",
			"WallGenericCornerRound"
		},
		{
			"WallCastleTopBrick",
			"WallCastleMiddleBrick"
		},
		{
			"WallCastleTopNobrick1",
			"WallGeneric"
		},
		{
			"WallCastleWindowTopBrick",
			"WallCastleWindowMiddleBrick"
		},
		{
			"WallCastleWindowTopNobrick",
			"WallCastleWindowMiddleNobrick"
		},
		{
			"RoofCastleBlock",
			"BlockGenericQuarter"
		},
		{
			"FloorCastle",
			"RoofGenericFlat"
		},
		{
			"Deliveries",
			"DeliveriesPadStandalone"
		},
		{
			"TrashDump",
			"TrashDumpStandalone"
		}
	};

	// Shows the loading text for a frame, then loads the asset: its OnEnable registers prefabs, scriptable objects, filters and themes by name
	public static IEnumerator LoadAsync()
	{
		yield return null;
		_ = Instance;
	}

	/// <summary>
	/// Creates pools for the pooled item and effect prefabs and for each terrain type's ground
	/// decorators, then sorts the deco, shop and attraction lists by display name.
	/// </summary>
	public void onStartGame()
	{
		broomGO.CreatePool();
		wrenchGO.CreatePool();
		smartphoneGO.CreatePool();
		vomitFootprintGO.CreatePool();
		footDustParticlesGO.CreatePool();
		waterStormWaveGO.CreatePool();
		waterRainSplashGO.CreatePool();
		terrainQuadGO.CreatePool();
		// Both the regular and the sprinkled decorators of each terrain type are pooled with the
		// same capacity argument.
		TerrainType[] allTerrainTypes = terrainTypes;
		foreach (TerrainType terrainType in allTerrainTypes)
		{
			GameObject[] groundDecorators = terrainType.groundDecoratorGOs;
			foreach (GameObject groundDecorator in groundDecorators)
			{
				groundDecorator.CreatePool(250);
			}
			GameObject[] sprinkledDecorators = terrainType.groundDecoratorSprinkledGOs;
			foreach (GameObject sprinkledDecorator in sprinkledDecorators)
			{
				sprinkledDecorator.CreatePool(250);
			}
		}
		// A null deco or a null name leaves comparison at 0, so the pair falls through to the
		// tie-breaker.
		decoObjects.Sort((Deco s1, Deco s2) => {
			int comparison = 0;
			if (s1 != null && s2 != null)
			{
				string s1Name = s1.getName();
				string s2Name = s2.getName();
				if (s1Name != null && s2Name != null)
				{
					comparison = s1Name.CompareTo(s2Name);
				}
			}
			// Equal names keep serializablePrefabs order: decos named "Bench" at indices 3 and 7
			// give 3 - 7 = -4, so index 3 sorts first. A deco registered only through
			// registerObject has index -1 and sorts before array decos with the same name.
			if (comparison == 0)
			{
				return Array.IndexOf(serializablePrefabs.gameObjects, s1.gameObject) - Array.IndexOf(serializablePrefabs.gameObjects, s2.gameObject);
			}
			return comparison;
		});
		// Compares by name only; List.Sort is not stable, so shops or attractions with equal names
		// can end up in any order.
		shopObjects.Sort((Shop s1, Shop s2) => s1.getName().CompareTo(s2.getName()));
		attractionObjects.Sort((Attraction s1, Attraction s2) => s1.getName().CompareTo(s2.getName()));
	}

	/// <summary>
	/// Builds the registry in this order: it collapses the deprecated-name chains, then registers
	/// the serialized prefabs, scriptable objects, default filters and default themes.
	/// </summary>
	public void OnEnable()
	{
		// Iterates a copy because values are rewritten during the loop. Each value is followed
		// through the mapping until it is no longer a key, stopping if the chain returns to the
		// starting value; with A→B and B→C, A is rewritten to A→C.
		foreach (KeyValuePair<string, string> mapping in new Dictionary<string, string>(deprecatedPrefabMapping))
		{
			string resolvedName = mapping.Value;
			string nextName;
			while (deprecatedPrefabMapping.TryGetValue(resolvedName, out nextName) && nextName != mapping.Value)
			{
				resolvedName = nextName;
			}
			// Writes back only when the chain moved, so direct mappings stay as they are.
			if (resolvedName != mapping.Value)
			{
				deprecatedPrefabMapping[mapping.Key] = resolvedName;
			}
		}
		// Counts only non-null entries: a null slot logs a warning and does not advance index,
		// while a non-null prefab without a SerializedMonoBehaviour still does.
		int index = 0;
		GameObject[] prefabGOs = serializablePrefabs.gameObjects;
		foreach (GameObject prefabGO in prefabGOs)
		{
			if (prefabGO == null)
			{
				Debug.LogWarning("Prefab doesn't exist anymore. Rebuild prefab list!");
			}
			else
			{
				SerializedMonoBehaviour prefabBehaviour = prefabGO.GetComponent<SerializedMonoBehaviour>();
				if (prefabBehaviour != null)
				{
					registerObject(prefabBehaviour);
					// The enum name is stored as the lookup key while registerObject uses
					// getReferenceName, so getPrefab(Prefabs) finds a prefab only if the enum
					// value's name equals its reference name.
					Prefabs prefabKey = (Prefabs)index;
					prefabNameAssoc.Add(prefabKey, prefabKey.ToString());
				}
				index++;
			}
		}
		index = 0;
		// Here index advances for every entry, null or not, and the same enum-name-must-match rule
		// applies to ScriptableObjectPrefab.
		ScriptableObject[] prefabScriptableObjects = scriptableObjectPrefabs.scriptableObjects;
		foreach (ScriptableObject scriptableObject in prefabScriptableObjects)
		{
			if (scriptableObject is ReferenceableScriptableObject)
			{
                registerObject(scriptableObject);
				ScriptableObjectPrefab scriptableObjectKey = (ScriptableObjectPrefab)index;
				scriptableObjectPrefabNameAssoc.Add(scriptableObjectKey, scriptableObjectKey.ToString());
			}
			index++;
		}
		ColorCorrectionFilter[] defaultFilters = defaultColorCorrectionFilters;
		foreach (ColorCorrectionFilter colorCorrectionFilter in defaultFilters)
		{
			registerColorCorrectionFilter(colorCorrectionFilter);
		}
		ThemeContainer[] defaultThemeContainers = defaultThemes;
		foreach (ThemeContainer theme in defaultThemeContainers)
		{
			registerTheme(theme);
		}
	}

	/// <summary>
	/// Dispatches by runtime type; objects of any other type are ignored without a message.
	/// </summary>
	public void registerObject(UnityEngine.Object obj)
	{
		if (obj is SerializedMonoBehaviour)
		{
			registerSerializedMonoBehaviour((SerializedMonoBehaviour)obj);
		}
		else if (obj is ReferenceableScriptableObject)
		{
			registerReferenceableScriptableObject((ReferenceableScriptableObject)obj);
		}
	}

	/// <summary>
	/// A null reference name logs an error and skips the object. An existing entry under the name
	/// is fully unregistered first, which also drops it from the category lists and the mod map, so
	/// the newcomer replaces it everywhere.
	/// </summary>
	private void registerSerializedMonoBehaviour(SerializedMonoBehaviour smb)
	{
		string referenceName = smb.getReferenceName();
		if (referenceName == null)
		{
			Debug.LogError("Can't register object " + smb.name + ": referenceName is null");
			return;
		}
		if (serializeableMonoBehaviours.ContainsKey(referenceName))
		{
			unregisterSerializedMonoBehaviour(referenceName);
		}
		serializeableMonoBehaviours.Add(referenceName, smb);
		if (modContext != null)
		{
			serializeableMonoBehaviourModAssoc.Add(referenceName, modContext);
		}
		if (smb is BuildableObject)
		{
			buildableObjects.Add((BuildableObject)smb);
		}
		if (smb is Deco)
		{
			decoObjects.Add((Deco)smb);
		}
		if (smb is Structure)
		{
			structureObjects.Add((Structure)smb);
		}
		if (smb is Shop)
		{
			shopObjects.Add((Shop)smb);
		}
		if (smb is Attraction)
		{
			attractionObjects.Add((Attraction)smb);
		}
		if (smb is UtilityBuilding)
		{
			utilityBuildingObjects.Add((UtilityBuilding)smb);
		}
		if (smb is PathAttachment)
		{
			pathAttachmentObjects.Add((PathAttachment)smb);
		}
		if (smb is Product)
		{
			productObjects.Add((Product)smb);
		}
	}

	/// <summary>
	/// Same null-name and replace-on-duplicate rules as for prefabs, without category lists or mod
	/// tagging.
	/// </summary>
	private void registerReferenceableScriptableObject(ReferenceableScriptableObject referenceableScriptableObject)
	{
		string referenceName = referenceableScriptableObject.getReferenceName();
		if (referenceName == null)
		{
			Debug.LogError("Can't register object " + referenceableScriptableObject.name + ": referenceName is null");
			return;
		}
		if (referenceableScriptableObjects.ContainsKey(referenceName))
		{
			unregisterReferenceableScriptableObject(referenceName);
		}
		referenceableScriptableObjects.Add(referenceName, referenceableScriptableObject);
	}

	/// <summary>
	/// Dispatches by runtime type like registerObject; other types are ignored.
	/// </summary>
	public void unregisterObject(UnityEngine.Object obj)
	{
		if (obj is SerializedMonoBehaviour)
		{
			unregisterSerializedMonoBehaviour((SerializedMonoBehaviour)obj);
		}
		else if (obj is ReferenceableScriptableObject)
		{
			unregisterReferenceableScriptableObject((ReferenceableScriptableObject)obj);
		}
	}

	/// <summary>
	/// Precondition: the name must be registered, because the indexer throws KeyNotFoundException
	/// otherwise; the caller checks ContainsKey first.
	/// </summary>
	private void unregisterSerializedMonoBehaviour(string referenceName)
	{
		unregisterSerializedMonoBehaviour(serializeableMonoBehaviours[referenceName]);
	}

	private void unregisterSerializedMonoBehaviour(SerializedMonoBehaviour smb)
	{
		if (smb == null)
		{
			return;
		}
		string referenceName = smb.getReferenceName();
		// Removes the name from both maps and the object from every category list it matches;
		// List.Remove does nothing when the object isn't in a list.
		serializeableMonoBehaviours.Remove(referenceName);
		serializeableMonoBehaviourModAssoc.Remove(referenceName);
		if (smb is BuildableObject)
		{
			buildableObjects.Remove((BuildableObject)smb);
		}
		if (smb is Deco)
		{
			decoObjects.Remove((Deco)smb);
		}
		if (smb is Structure)
		{
			structureObjects.Remove((Structure)smb);
		}
		if (smb is Shop)
		{
			shopObjects.Remove((Shop)smb);
		}
		if (smb is Attraction)
		{
			attractionObjects.Remove((Attraction)smb);
		}
		if (smb is UtilityBuilding)
		{
			utilityBuildingObjects.Remove((UtilityBuilding)smb);
		}
		if (smb is PathAttachment)
		{
			pathAttachmentObjects.Remove((PathAttachment)smb);
		}
		if (smb is Product)
		{
			productObjects.Remove((Product)smb);
		}
	}

	/// <summary>
	/// Same precondition as the prefab overload: the name must already be registered.
	/// </summary>
	private void unregisterReferenceableScriptableObject(string referenceName)
	{
		unregisterReferenceableScriptableObject(referenceableScriptableObjects[referenceName]);
	}

	private void unregisterReferenceableScriptableObject(ReferenceableScriptableObject referenceableScriptableObject)
	{
		if (referenceableScriptableObject == null)
		{
			return;
		}
		referenceableScriptableObjects.Remove(referenceableScriptableObject.getReferenceName());
	}

	/// <summary>
	/// Returns the mod that was active when the prefab was registered, or null for a null argument
	/// or a base game prefab.
	/// </summary>
	public ModManager.ModEntry getModForSerializedMonoBehaviour(SerializedMonoBehaviour smb)
	{
		if (smb == null)
		{
			return null;
		}
		if (serializeableMonoBehaviourModAssoc.ContainsKey(smb.getReferenceName()))
		{
			return serializeableMonoBehaviourModAssoc[smb.getReferenceName()];
		}
		return null;
	}

	/// <summary>
	/// Returns null for an empty registry; a null or unknown identifier returns the first
	/// registered filter, so callers get a filter whenever any exists.
	/// </summary>
	public ColorCorrectionFilter getColorCorrectionFilter(string identifier)
	{
		if (colorCorrectionFilters.Count <= 0)
		{
			return null;
		}
		if (identifier != null)
		{
			foreach (ColorCorrectionFilter colorCorrectionFilter in colorCorrectionFilters)
			{
				if (colorCorrectionFilter.identifier == identifier)
				{
					return colorCorrectionFilter;
				}
			}
		}
		return colorCorrectionFilters[0];
	}

	/// <summary>
	/// A filter with the same identifier is removed and the new one appended, which can move the
	/// fallback: defaults [A, B] plus A' with A's identifier gives [B, A'], so the fallback becomes
	/// B.
	/// </summary>
	public void registerColorCorrectionFilter(ColorCorrectionFilter colorCorrectionFilter)
	{
		if (colorCorrectionFilter.identifier == null)
		{
			Debug.LogError("Can't register color correction filter - identifier property is null.");
			return;
		}
		// Loops over a copy because matching filters are removed from the list inside the loop.
		foreach (ColorCorrectionFilter existingFilter in colorCorrectionFilters.ToArray())
		{
			if (existingFilter.identifier == colorCorrectionFilter.identifier)
			{
				unregisterColorCorrectionFilter(existingFilter);
			}
		}
		colorCorrectionFilters.Add(colorCorrectionFilter);
	}

	public void unregisterColorCorrectionFilter(string identifier)
	{
		unregisterColorCorrectionFilter(getColorCorrectionFilter(identifier));
	}

	public void unregisterColorCorrectionFilter(ColorCorrectionFilter colorCorrectionFilter)
	{
		colorCorrectionFilters.Remove(colorCorrectionFilter);
	}

	/// <summary>
	/// Returns null when no theme has the tag.
	/// </summary>
	public ThemeContainer getTheme(string themeTag)
	{
		ThemeContainer themeContainer;
		if (themeTagThemeContainerAssoc.TryGetValue(themeTag, out themeContainer))
		{
			return themeContainer;
		}
		return null;
	}

	/// <summary>
	/// Null and duplicate-tag themes log an error and leave the registered theme in place;
	/// otherwise the theme goes into both the list and the map, so the two stay in step.
	/// </summary>
	public void registerTheme(ThemeContainer theme)
	{
		if (theme == null)
		{
			Debug.LogError("Can't register theme - is null");
		}
		else if (themeTagThemeContainerAssoc.ContainsKey(theme.themeTag))
		{
			Debug.LogError("Can't register theme - a theme with tag " + theme.themeTag + " already exists.");
		}
		else
		{
			themes.Add(theme);
			themeTagThemeContainerAssoc.Add(theme.themeTag, theme);
		}
	}

	public void unregisterTheme(ThemeContainer theme)
	{
		// The tag entry is removed only if this theme was in the list, so an unregistered theme
		// can't remove the map entry of a registered theme with the same tag.
		if (themes.Remove(theme))
		{
			themeTagThemeContainerAssoc.Remove(theme.themeTag);
		}
	}

	/// <summary>
	/// Returns null for enum values that got no prefab in OnEnable.
	/// </summary>
	public string resolvePrefabName(Prefabs prefab)
	{
		if (prefabNameAssoc.ContainsKey(prefab))
		{
			return prefabNameAssoc[prefab];
		}
		return null;
	}

	public string resolveScriptableObjectName(ScriptableObjectPrefab scriptableObjectPrefab)
	{
		if (scriptableObjectPrefabNameAssoc.ContainsKey(scriptableObjectPrefab))
		{
			return scriptableObjectPrefabNameAssoc[scriptableObjectPrefab];
		}
		return null;
	}

	/// <summary>
	/// Resolves a name, trying the deprecated mapping once when the name isn't registered:
	/// "RideEntrance" logs a warning and returns the "AttractionEntrance" prefab if that is
	/// registered. Null and unknown names return null.
	/// </summary>
	public SerializedMonoBehaviour getPrefab(string prefabName)
	{
		if (prefabName == null)
		{
			return null;
		}
		if (!serializeableMonoBehaviours.ContainsKey(prefabName))
		{
			if (!deprecatedPrefabMapping.ContainsKey(prefabName))
			{
				return null;
			}
			string replacementName = deprecatedPrefabMapping[prefabName];
			Debug.LogWarning("Deprecated prefab " + prefabName + " - using " + replacementName);
			prefabName = replacementName;
			if (!serializeableMonoBehaviours.ContainsKey(prefabName))
			{
				return null;
			}
		}
		return serializeableMonoBehaviours[prefabName];
	}

	/// <summary>
	/// The as-cast returns null when the prefab isn't a T.
	/// </summary>
	public T getPrefab<T>(string prefabName) where T : SerializedMonoBehaviour
	{
		return getPrefab(prefabName) as T;
	}

	public SerializedMonoBehaviour getPrefab(Prefabs prefab)
	{
		return getPrefab(resolvePrefabName(prefab));
	}

	public T getPrefab<T>(Prefabs prefab) where T : SerializedMonoBehaviour
	{
		return getPrefab(prefab) as T;
	}

	/// <summary>
	/// Returns null when the enum value or name is unknown, or when the asset isn't a T.
	/// </summary>
	public T getReferenceableScriptableObject<T>(ScriptableObjectPrefab scriptableObjectPrefab) where T : ReferenceableScriptableObject
	{
		return getReferenceableScriptableObject<T>(resolveScriptableObjectName(scriptableObjectPrefab));
	}

	public T getReferenceableScriptableObject<T>(string scriptableObjectPrefabName) where T : ReferenceableScriptableObject
	{
		// The null check must come first, because ContainsKey throws on a null key.
		if (scriptableObjectPrefabName == null || !referenceableScriptableObjects.ContainsKey(scriptableObjectPrefabName))
		{
			return null;
		}
		return referenceableScriptableObjects[scriptableObjectPrefabName] as T;
	}

	/// <summary>
	/// Places the copy at the origin with identity rotation.
	/// </summary>
	public T instantiatePrefab<T>(Prefabs prefab) where T : SerializedMonoBehaviour
	{
		return instantiatePrefab<T>(prefab, Vector3.zero, Quaternion.identity);
	}

	/// <summary>
	/// An enum value with no resolved name returns null and instantiates nothing.
	/// </summary>
	public T instantiatePrefab<T>(Prefabs prefab, Vector3 position, Quaternion rotation) where T : SerializedMonoBehaviour
	{
		string resolvedPrefabName = resolvePrefabName(prefab);
		if (resolvedPrefabName != null)
		{
			return instantiatePrefab<T>(resolvedPrefabName, position, rotation);
		}
		return null;
	}

	public T instantiatePrefab<T>(string prefabName) where T : SerializedMonoBehaviour
	{
		return instantiatePrefab<T>(prefabName, Vector3.zero, Quaternion.identity);
	}

	/// <summary>
	/// Goes through getPrefab, so deprecated names still work; a missing prefab returns null and
	/// nothing is instantiated.
	/// </summary>
	public T instantiatePrefab<T>(string prefabName, Vector3 position, Quaternion rotation) where T : SerializedMonoBehaviour
	{
		SerializedMonoBehaviour prefab = getPrefab(prefabName);
		if (prefab == null)
		{
			return null;
		}
		return UnityEngine.Object.Instantiate(prefab, position, rotation) as T;
	}

	/// <summary>
	/// Read-only views of the live lists: later registrations and sorts show through them, but
	/// callers can't change the lists.
	/// </summary>
	public ReadOnlyCollection<BuildableObject> getBuildableObjects()
	{
		return buildableObjects.AsReadOnly();
	}

	public ReadOnlyCollection<Deco> getDecoObjects()
	{
		return decoObjects.AsReadOnly();
	}

	public ReadOnlyCollection<Structure> getStructureObjects()
	{
		return structureObjects.AsReadOnly();
	}

	public ReadOnlyCollection<Shop> getShopObjects()
	{
		return shopObjects.AsReadOnly();
	}

	public ReadOnlyCollection<Attraction> getAttractionObjects()
	{
		return attractionObjects.AsReadOnly();
	}

	public ReadOnlyCollection<UtilityBuilding> getUtilityBuildingObjects()
	{
		return utilityBuildingObjects.AsReadOnly();
	}

	public ReadOnlyCollection<PathAttachment> getPathAttachmentObjects()
	{
		return pathAttachmentObjects.AsReadOnly();
	}

	public ReadOnlyCollection<Product> getProductObjects()
	{
		return productObjects.AsReadOnly();
	}

	public ReadOnlyCollection<ColorCorrectionFilter> getColorCorrectionFilters()
	{
		return colorCorrectionFilters.AsReadOnly();
	}

	public ReadOnlyCollection<ThemeContainer> getThemes()
	{
		return themes.AsReadOnly();
	}

	/// <summary>
	/// Lazily yields each theme's display name in registration order; because it runs only when
	/// enumerated, themes added before then are included.
	/// </summary>
	public IEnumerable<string> extractString()
	{
		foreach (ThemeContainer theme in themes)
		{
			yield return theme.displayName;
		}
	}
}
