/*
 * Shared base for building tools that act as the active mouse tool. It makes private copies of the
 * three ghost materials, pulses their alpha every frame and tracks the mouse-down state. While the
 * mouse is down it registers an escape handler that cancels the press. Subclasses react through
 * onMouseDownChanged, which runs only when the state actually changes.
 */
using UnityEngine;

public class BuilderBase : MonoBehaviour, IMouseTool
{
	public Material ghostMaterial;

	public Material ghostCantBuildMaterial;

	public Material ghostIntersectMaterial;

	protected GameController gameController;

	protected Material ghostMaterialInstance;

	protected Material ghostCantBuildMaterialInstance;

	protected Material ghostIntersectMaterialInstance;

	protected float ghostPulse;

	protected bool mouseDown { get; private set; }

	protected Vector3 mouseDownWorldPosition;

	protected Vector3 currentMouseWorldPosition;

	public bool canEscapeOut = true;

	public bool isMouseTool = true;

	protected virtual void Awake()
	{
		gameController=GameController.Instance;
		// The copies let the alpha pulse change these materials without altering the shared
		// assets.
		ghostMaterialInstance=Object.Instantiate(ghostMaterial);
		ghostCantBuildMaterialInstance=Object.Instantiate(ghostCantBuildMaterial);
		ghostIntersectMaterialInstance=Object.Instantiate(ghostIntersectMaterial);
	}

	protected virtual void Start()
	{
	}

	protected virtual void OnEnable()
	{
		if (isMouseTool)
		{
			gameController.enableMouseTool(this);
		}
		gameController.terrainGridProjector.setCurrentlyEnabled(currentlyEnabled: true);
	}

	protected virtual void OnDisable()
	{
		if (!GameController.Instance.isQuittingGame)
		{
			EscapeHierarchy.Instance.remove(onEscapeBuilding);
			gameController.park.forceDisableUndergroundMode();
			gameController.terrainGridProjector.setCurrentlyEnabled(currentlyEnabled: false);
		}
	}

	protected virtual void Update()
	{
		ghostPulse+=Time.unscaledDeltaTime*5f;
		// Alpha swings between 130/255 and 170/255. It uses unscaled time, so the pulse keeps
		// going when game time is slowed or paused.
		var ghostAlpha=(150f+Mathf.Sin(ghostPulse)*20f)/255f;
		var color=ghostMaterialInstance.color;
		color.a=ghostAlpha;
		ghostMaterialInstance.color=color;
		color=ghostCantBuildMaterialInstance.color;
		color.a=ghostAlpha;
		ghostCantBuildMaterialInstance.color=color;
		color=ghostIntersectMaterialInstance.color;
		color.a=ghostAlpha;
		ghostIntersectMaterialInstance.color=color;
	}

	protected virtual void OnDestroy()
	{
		if (!gameController.isQuittingGame)
		{
			gameController.removeMouseTool(this);
		}
	}

	protected void setMouseDown(bool newMouseDown)
	{
		if (mouseDown!=newMouseDown)
		{
			mouseDown=newMouseDown;
			if (mouseDown)
			{
				// While the button is down, Escape runs onEscapeBuilding, which releases the
				// press; the handler is removed again on release or when the tool is disabled.
				EscapeHierarchy.Instance.push(onEscapeBuilding);
			}
			else
			{
				EscapeHierarchy.Instance.remove(onEscapeBuilding);
			}
			onMouseDownChanged();
		}
	}

	protected virtual void onEscapeBuilding()
	{
		setMouseDown(newMouseDown: false);
	}

	protected virtual void onMouseDownChanged()
	{
	}

	public virtual void onMouseToolEnable()
	{
		base.enabled=true;
	}

	public virtual void onMouseToolDisable()
	{
		base.enabled=false;
	}

	public virtual void onMouseToolRemove()
	{
	}

	public virtual bool canEscapeMouseTool()
	{
		return canEscapeOut;
	}

	public virtual GameController.GameFeature getDisallowedFeatures()
	{
		return GameController.GameFeature.Picking;
	}
}
