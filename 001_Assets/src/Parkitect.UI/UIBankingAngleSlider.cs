/*
 * A circular slider for a banking angle in whole degrees, where 0 points straight down. Drag and
 * scroll produce a raw angle. snapLimitAndSetAngle snaps it to 5° or 45° steps and clamps it
 * around startAngle and to ±angleLimit. The angle setter then raises OnDeltaAngleChanged and
 * repositionHandle updates the handle, indicator, text and delta arc. Three instances of one
 * material draw arcs for the absolute limit, the segment limit and the current delta.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UIBankingAngleSlider : MonoBehaviour, IDragHandler, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler, IScrollHandler
	{
		private const float angleOffset = 270f;

		private static int snapAngle
		{
			get
			{
				// Holding the BuildingChangeHeight input switches to coarse 45° steps; otherwise
				// steps are 5°.
				return (!InputManager.getKey("BuildingChangeHeight") ? 5 : 45);
			}
		}

		[SerializeField]
		private UIBankingAngleSliderHandle handle;

		[SerializeField]
		private RectTransform rotationIndicator;

		[SerializeField]
		private Text angleText;

		[SerializeField]
		private Material angleLimitMaterial;

		[SerializeField]
		private Image bankingAngleLimitImage;

		[SerializeField]
		private Image bankingAngleSegmentLimitImage;

		[SerializeField]
		private Image bankingAngleDeltaImage;

		[SerializeField]
		private bool highlightAngleDelta = true;

		private int __angle;

		private int __angleLimit;

		private int __deltaAngleLimit = 360;

		private int __startAngle;

		private Material angleLimitMaterialInstance;

		private Material angleSegmentLimitMaterialInstance;

		private Material angleDeltaMaterialInstance;

		private bool __interactable = true;

		private RectTransform rectTransform;

		private float radius;

		private float handleRadius;

		private float handleSize;

		private float rotationIndicatorInitialRotation;

		private bool isDragging;

		public int angle
		{
			get
			{
				return this.__angle;
			}
			set
			{
				// Only a real change fires the event and moves the handle. This setter does no
				// snapping or clamping itself.
				if (this.__angle != value)
				{
					this.__angle = value;
					this.invokeDeltaAngleChanged();
					this.repositionHandle();
				}
			}
		}

		public int angleLimit
		{
			get
			{
				return this.__angleLimit;
			}
			set
			{
				this.__angleLimit = value;
				this.angleLimitMaterialInstance.SetFloat("_StartAngle", (float)value);
				// The arc starts at +limit and sweeps -2×limit, covering the range -limit to
				// +limit. For example, a limit of 60 draws from 60 down to -60.
				this.angleLimitMaterialInstance.SetFloat("_DeltaAngle", (float)(-2 * value));
			}
		}

		public int deltaAngleLimit
		{
			get
			{
				return this.__deltaAngleLimit;
			}
			set
			{
				// The stored value is made non-negative, and the current angle is re-snapped so it
				// obeys the new limit at once.
				this.__deltaAngleLimit = Mathf.Abs(value);
				this.snapLimitAndSetAngle(this.angle);
				// The segment arc spans startAngle±value, cut to ±angleLimit when that limit is
				// below 180. For example, start 30, value 40 and limit 60 give an arc from 60 down
				// to -10.
				float upperLimit = (float)(this.startAngle + value);
				float lowerLimit = (float)(this.startAngle - value);
				if (this.angleLimit < 180)
				{
					upperLimit = Mathf.Min(upperLimit, (float)this.angleLimit);
					lowerLimit = Mathf.Max(lowerLimit, (float)-this.angleLimit);
				}
				this.angleSegmentLimitMaterialInstance.SetFloat("_StartAngle", upperLimit);
				this.angleSegmentLimitMaterialInstance.SetFloat("_DeltaAngle", lowerLimit - upperLimit);
			}
		}

		public bool interactable
		{
			get
			{
				return this.__interactable;
			}
			set
			{
				this.__interactable = value;
				// The segment limit arc is visible only while the slider is interactable.
				this.bankingAngleSegmentLimitImage.gameObject.SetActive(this.__interactable);
			}
		}

		public int startAngle
		{
			get
			{
				return this.__startAngle;
			}
			set
			{
				// Wrapped into -180..180 before the comparison, so 270 and -90 count as the same
				// start.
				value = UIBankingAngleSlider.normalizeAngle180(value);
				if (this.__startAngle != value)
				{
					this.__startAngle = value;
					// Written to the backing field directly, so angle jumps to the new start
					// unsnapped and the reported delta is 0.
					this.__angle = value;
					this.invokeDeltaAngleChanged();
					this.repositionHandle();
				}
			}
		}

		public UIBankingAngleSlider()
		{
		}

		private void Awake()
		{
			// Saved so repositionHandle can rotate the indicator relative to its authored
			// rotation.
			this.rotationIndicatorInitialRotation = this.rotationIndicator.localEulerAngles.z;
			this.rectTransform = base.GetComponent<RectTransform>();
			// The handle's authored distance from the center becomes the radius of the circle it
			// moves on.
			this.handleRadius = this.handle.transform.localPosition.magnitude;
			// Separate material instances let each arc keep its own _StartAngle and _DeltaAngle.
			this.angleLimitMaterialInstance = UnityEngine.Object.Instantiate<Material>(this.angleLimitMaterial);
			this.bankingAngleLimitImage.material = this.angleLimitMaterialInstance;
			this.angleSegmentLimitMaterialInstance = UnityEngine.Object.Instantiate<Material>(this.angleLimitMaterial);
			this.bankingAngleSegmentLimitImage.material = this.angleSegmentLimitMaterialInstance;
			this.angleDeltaMaterialInstance = UnityEngine.Object.Instantiate<Material>(this.angleLimitMaterial);
			this.bankingAngleDeltaImage.material = this.angleDeltaMaterialInstance;
		}

		private int getAngleForUI()
		{
			// Shows the magnitude after wrapping into -180..180, so -30 reads 30° and 200 reads
			// 160°.
			return Mathf.Abs(UIBankingAngleSlider.normalizeAngle180(this.angle));
		}

		public void OnDrag(PointerEventData pointerEventData)
		{
			if (this.isDragging)
			{
				this.onSetHandlePosition(pointerEventData);
			}
		}

		private void invokeDeltaAngleChanged()
		{
			if (this.OnDeltaAngleChanged != null)
			{
				int deltaAngle = this.angle - this.startAngle;
				this.OnDeltaAngleChanged(deltaAngle);
			}
		}

		private static int normalizeAngle(int angle)
		{
			// Maps any int into 0..359, negatives included; for example, -30 gives 330.
			return (angle % 360 + 360) % 360;
		}

		private static int normalizeAngle180(int angle)
		{
			// C# % keeps the sign, so the fix-ups bring the value into range. For example, 270
			// gives -90 and -190 gives 170, while 180 and -180 stay as they are.
			angle %= 360;
			if (angle < -180)
			{
				angle += 360;
			}
			else if (angle > 180)
			{
				angle -= 360;
			}
			return angle;
		}

		private static float normalizeAngle180(float angle)
		{
			angle %= 360f;
			if (angle < -180f)
			{
				angle += 360f;
			}
			else if (angle > 180f)
			{
				angle -= 360f;
			}
			return angle;
		}

		public void OnPointerDown(PointerEventData pointerEventData)
		{
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, pointerEventData.position, pointerEventData.pressEventCamera, out localPoint);
			float distance = localPoint.magnitude;
			// Presses beyond the outer radius, or inside the inner edge of the handle ring, are
			// ignored. Only presses on the ring start a drag.
			if (distance > this.radius || distance < this.handleRadius - this.handleSize / 2f)
			{
				return;
			}
			this.isDragging = true;
			this.onSetHandlePosition(pointerEventData);
		}

		public void OnPointerUp(PointerEventData pointerEventData)
		{
			this.isDragging = false;
		}

		private void onSetHandlePosition(PointerEventData pointerEventData)
		{
			if (!this.interactable)
			{
				return;
			}
			Vector2 localPoint = new Vector2();
			RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, pointerEventData.position, pointerEventData.pressEventCamera, out localPoint);
			// Subtracting 270 makes straight down 0°. For example, a pointer to the right (atan2
			// 0) gives -270, which normalizes to 90.
			float newAngle = Mathf.Atan2(localPoint.y, localPoint.x) * Mathf.Rad2Deg - 270f;
			newAngle = UIBankingAngleSlider.normalizeAngle180(newAngle);
			// With a limit of 180 or more the angle may pass ±180, so the raw angle is moved to
			// the side nearest the current angle. For example, current 170 and raw -175 differ by
			// -345, so the raw angle becomes 185.
			if (this.angleLimit >= 180)
			{
				float difference = newAngle - (float)this.__angle;
				if (difference > 180f)
				{
					newAngle = newAngle - 360f;
				}
				if (difference < -180f)
				{
					newAngle = newAngle + 360f;
				}
			}
			this.snapLimitAndSetAngle(newAngle);
		}

		private void repositionHandle()
		{
			// The inverse of the pointer mapping: adding 270 puts angle 0 at the bottom of the
			// circle.
			float radians = ((float)this.angle + 270f) * Mathf.Deg2Rad;
			float x = this.handleRadius * Mathf.Cos(radians);
			float y = this.handleRadius * Mathf.Sin(radians);
			this.handle.rectTransform.localPosition = new Vector3(x, y, 0f);
			this.rotationIndicator.localRotation = Quaternion.Euler(0f, 0f, (float)this.__angle + this.rotationIndicatorInitialRotation);
			this.angleText.text = string.Concat(this.getAngleForUI().ToString(), '°');
			if (this.highlightAngleDelta)
			{
				// The delta arc starts at startAngle mapped into 0..359 and sweeps the signed
				// difference to angle.
				this.angleDeltaMaterialInstance.SetFloat("_StartAngle", (float)UIBankingAngleSlider.normalizeAngle(this.startAngle));
				this.angleDeltaMaterialInstance.SetFloat("_DeltaAngle", (float)(this.angle - this.startAngle));
			}
		}

		public void OnScroll(PointerEventData eventData)
		{
			if (!this.interactable || this.isDragging)
			{
				return;
			}
			int snapAngle = UIBankingAngleSlider.snapAngle;
			float step = Mathf.Sign(eventData.scrollDelta.y) * (float)snapAngle;
			// When the angle is more than 1° off the step grid, only half a step is taken, so it
			// lands on the nearest grid line. For example, angle 30 with 45° steps gives 52.5,
			// which snaps to 45 rather than the 90 a full step would give.
			if (Mathf.RoundToInt((float)Mathf.Abs(this.angle)) % snapAngle > 1)
			{
				step = step / 2f;
			}
			this.snapLimitAndSetAngle((float)this.angle + step);
		}

		private void snapLimitAndSetAngle(float floatAngle)
		{
			int snapAngle = UIBankingAngleSlider.snapAngle;
			int snappedAngle = Mathf.RoundToInt(floatAngle / (float)snapAngle) * snapAngle;
			// The swing from startAngle is capped by the smaller of twice angleLimit and
			// deltaAngleLimit. For example, limit 30 and delta limit 360 allow ±60 around the
			// start.
			int maxDelta = Mathf.Min(this.angleLimit * 2, this.deltaAngleLimit);
			snappedAngle = this.startAngle + Mathf.Clamp(snappedAngle - this.startAngle, -maxDelta, maxDelta);
			// Below 180, the absolute angle must also stay within ±angleLimit; this is applied
			// after the delta clamp.
			if (this.angleLimit < 180)
			{
				snappedAngle = Mathf.Clamp(snappedAngle, -this.angleLimit, this.angleLimit);
			}
			// Assigning through the property fires the event and moves the handle only when the
			// value changes.
			this.angle = snappedAngle;
		}

		private void Start()
		{
			this.repositionHandle();
			// The outer press radius is half the slider's height.
			this.radius = this.rectTransform.rect.height / 2f;
			this.handleSize = this.handle.rectTransform.rect.height;
		}

		/// <summary>
		/// Listeners receive angle minus startAngle, the change relative to the start, not the
		/// absolute angle.
		/// </summary>
		public event UIBankingAngleSlider.OnAngleChangedHandler OnDeltaAngleChanged;

		public delegate void OnAngleChangedHandler(int deltaAngle);
	}
}
