/*
 * Lets the player raise or lower a tower ride one section at a time by dragging a screen-space
 * handle that floats above the tower. A left press shows a height label and a guide line. From
 * then on each Update runs OnDrag, which measures the cursor's screen distance from the tower top
 * and converts it to world units with getWorldSize. Once that distance reaches one world unit's
 * worth of pixels, the height steps by one, the drag offset resets, and sound, particles and
 * camera shake follow. Nothing happens until setTowerRide supplies the tower.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TowerRideHeightHandle : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IEventSystemHandler
	{
		private const int dragHeight = 1;
		[SerializeField]
		private Image icon;
		private RectTransform rectTransform;
		private TowerRide towerRide;
		private HeightLineDrawer heightLineDrawer;
		private UIWorldSpaceText towerHeightText;
		/// <summary>
		/// Per-axis pulse strength: multiplied by 0.15 in Update, the icon scale swings by ±0.075
		/// on x, ±0.3 on y and ±0.15 on z.
		/// </summary>
		private Vector3 iconScale = new Vector3(0.5f, 2f, 1f);
		/// <summary>
		/// Cursor offset from the tower top in screen pixels; dividing by getWorldSize turns it
		/// into world units.
		/// </summary>
		private float dragAmount;
		private bool isDragging;

		private void Awake()
		{
			this.rectTransform = base.GetComponent<RectTransform>();
			// The label and line drawer are instances owned by this handle, hidden until a left
			// press and destroyed in OnDestroy.
			this.towerHeightText = UnityEngine.Object.Instantiate<UIWorldSpaceText>(ScriptableSingleton<UIAssetManager>.Instance.uiWorldSpaceTextGO);
			this.towerHeightText.gameObject.SetActive(false);
			this.heightLineDrawer = UnityEngine.Object.Instantiate<HeightLineDrawer>(ScriptableSingleton<UIAssetManager>.Instance.heightLineDrawerGO);
			this.heightLineDrawer.gameObject.SetActive(false);
		}

		private void Update()
		{
			if (this.towerRide == null)
			{
				return;
			}
			// Uses real time, so the pulse keeps going when game time is scaled or paused.
			this.icon.transform.localScale = Vector3.one + this.iconScale * Mathf.Sin(Time.realtimeSinceStartup * 4f) * 0.15f;
			if (this.isDragging)
			{
				this.OnDrag();
			}
			this.updatePosition();
		}

		private void updatePosition()
		{
			// Places the handle above the tower top, offset by the drag in world units, so it
			// follows the cursor during a drag and snaps back once dragAmount returns to zero.
			this.rectTransform.position = Camera.main.WorldToScreenPoint(this.towerRide.transform.position + Vector3.up * ((float)this.towerRide.getHeight() + this.dragAmount / this.getWorldSize()));
		}

		public void setTowerRide(TowerRide towerRide)
		{
			this.towerRide = towerRide;
			// Reparents under the world overlay before the first position update; this relies on
			// rectTransform having been set in Awake.
			this.rectTransform.SetParent(UIWorldOverlayController.Instance.rectTransform, false);
			this.updatePosition();
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			this.towerHeightText.gameObject.SetActive(true);
			this.heightLineDrawer.gameObject.SetActive(true);
			this.updateHeightText();
			this.isDragging = true;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			// Clearing the offset makes the next updatePosition snap the handle back onto the
			// tower top.
			this.dragAmount = 0f;
			this.towerHeightText.gameObject.SetActive(false);
			this.heightLineDrawer.gameObject.SetActive(false);
			this.isDragging = false;
		}

		public void OnDrag()
		{
			Vector3 top = this.towerRide.getTop();
			Vector3 screenTop = Camera.main.WorldToScreenPoint(top);
			float worldSize = this.getWorldSize();
			// Reads the mouse directly rather than a pointer event, because OnDrag is driven from
			// Update.
			this.dragAmount = Input.mousePosition.y - screenTop.y;
			// At or below the minimum height, downward drags are zeroed, so neither the guide line
			// nor a height step goes below it.
			if (this.towerRide.getHeight() <= this.towerRide.getMinHeight() && this.dragAmount < 0f)
			{
				this.dragAmount = 0f;
			}
			this.heightLineDrawer.setPoints(top + Vector3.up * this.dragAmount / worldSize, top);
			// Example: at 50 pixels per world unit, a cursor 30 pixels above the top only moves
			// the guide line, while 60 pixels raises the height by one. The offset then resets and
			// the top moves up, so the remaining distance is measured afresh next frame.
			if (Mathf.Abs(this.dragAmount) < worldSize)
			{
				return;
			}
			int height = this.towerRide.getHeight();
			int direction = 0;
			if (Input.mousePosition.y > screenTop.y)
			{
				direction = 1;
			}
			else
			{
				direction = -1;
			}
			this.towerRide.setHeight(this.towerRide.getHeight() + direction);
			this.heightLineDrawer.setPoints(Vector3.zero, Vector3.zero);
			this.dragAmount = 0f;
			this.updateHeightText();
			// Compares heights read before and after setHeight, so the effects follow the height
			// actually reported afterwards; no change plays nothing.
			int heightChange = this.towerRide.getHeight() - height;
			if (heightChange > 0)
			{
				Fabric.EventManager.Instance.PostEvent(this.towerRide.buildSection.name);
				GameObject plopParticles = UnityEngine.Object.Instantiate<GameObject>(ScriptableSingleton<AssetManager>.Instance.plopParticlesGO);
				// After a rise, the new top section sits at height minus one, which is where the
				// particles appear.
				plopParticles.transform.position = this.towerRide.transform.position + Vector3.up * (float)(this.towerRide.getHeight() - 1);
				GameController.Instance.cameraController.shake(0.25f, 0.01f);
			}
			else if (heightChange < 0)
			{
				Fabric.EventManager.Instance.PostEvent(this.towerRide.destroySection.name);
				GameObject destroyParticles = UnityEngine.Object.Instantiate<GameObject>(ScriptableSingleton<AssetManager>.Instance.plopParticlesGO);
				// After a fall, the particles appear at the new height, where the removed section
				// was.
				destroyParticles.transform.position = this.towerRide.transform.position + Vector3.up * (float)this.towerRide.getHeight();
				GameController.Instance.cameraController.shake(0.25f, 0.02f);
			}
		}

		private void updateHeightText()
		{
			this.towerHeightText.transform.position = this.towerRide.transform.position + Vector3.up * (float)this.towerRide.getHeight();
			this.towerHeightText.text.text = this.towerRide.getHeight().ToString();
		}

		private void OnDestroy()
		{
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}
			UnityEngine.Object.Destroy(this.towerHeightText.gameObject);
			UnityEngine.Object.Destroy(this.heightLineDrawer.gameObject);
		}

		private float getWorldSize()
		{
			// Screen-pixel length of one world unit just above the tower top, for the current
			// camera view.
			return Vector3.Distance(Camera.main.WorldToScreenPoint(this.towerRide.getTop() + Vector3.up * 1f), Camera.main.WorldToScreenPoint(this.towerRide.getTop()));
		}
	}
}
