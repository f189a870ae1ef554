/*
 * Shows how high a point sits above or below the terrain. The marker follows attachedTo if it is
 * set and measures its distance to the terrain point beneath it. It shows a dot projection once
 * that distance is at least half a height step, labels the rounded height at ground level and
 * draws a vertical line. A tick sound plays whenever the rounded height moves up or down a step.
 * The label is a separate object, not parented to the marker, so enabling, disabling and
 * destroying it are handled here.
 */
using Fabric;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
public class BuilderHeightMarker : MonoBehaviour
{
	private Projector dotProjector;

	private UIWorldSpaceText worldSpaceText;

	private HeightLineDrawer heightLineDrawer;

	public FabricEvent tickAddSound;

	public FabricEvent tickSubtractSound;

	public float heightChangeDelta;

	private float previousHeight;

	public Transform attachedTo { private get; set; }

	private void Awake()
	{
		dotProjector=GetComponentInChildren<Projector>();
		dotProjector.farClipPlane=17f;
		// The near plane mirrors the far plane, so the dot projects 17 units both above and below
		// the marker.
		dotProjector.nearClipPlane=-dotProjector.farClipPlane;
		worldSpaceText=Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiWorldSpaceTextGO);
		worldSpaceText.text.color=Color.white;
		heightLineDrawer=Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.heightLineDrawerGO);
		heightLineDrawer.transform.parent=base.transform;
	}

	private void OnDisable()
	{
		if (!GameController.Instance.isQuittingGame)
		{
			worldSpaceText.gameObject.SetActive(value: false);
		}
	}

	private void OnEnable()
	{
		worldSpaceText.gameObject.SetActive(value: true);
	}

	private void Update()
	{
		if (attachedTo!=null)
		{
			base.transform.position=attachedTo.position;
		}
		LandPatch terrain=GameController.Instance.park.getTerrain(base.transform.position);
		Vector3 groundPoint=base.transform.position;
		if (terrain!=null)
		{
			groundPoint=terrain.getPoint(base.transform.position);
		}
		var magnitude=(base.transform.position-groundPoint).magnitude;
		// The dot shows only once the marker is at least half a step off the ground; with a 0.25
		// step that means 0.125.
		var enabled=magnitude>=heightChangeDelta/2f;
		dotProjector.enabled=enabled;
		// Rounds to the nearest step; y = 2.6 with a 0.25 step gives round(10.4) * 0.25 = 2.5.
		float roundedHeight=Mathf.RoundToInt(base.transform.position.y*1f/heightChangeDelta)*heightChangeDelta;
		// previousHeight starts at 0, so the first frame at a non-zero rounded height already
		// plays a tick.
		if (roundedHeight!=previousHeight)
		{
			if (roundedHeight>previousHeight)
			{
				EventManager.Instance.PostEvent(tickAddSound.name);
			}
			else
			{
				EventManager.Instance.PostEvent(tickSubtractSound.name);
			}
		}
		worldSpaceText.text.text=roundedHeight.ToString();
		worldSpaceText.transform.position=groundPoint;
		// The sign flips the line when the marker is below the ground, so it always runs toward
		// the ground point.
		heightLineDrawer.setPoints(base.transform.position,base.transform.position+Vector3.down*magnitude*Mathf.Sign(base.transform.position.y-groundPoint.y));
		previousHeight=roundedHeight;
	}

	private void OnDestroy()
	{
		if (!GameController.Instance.isQuittingGame)
		{
			Object.Destroy(worldSpaceText.gameObject);
		}
	}
}
