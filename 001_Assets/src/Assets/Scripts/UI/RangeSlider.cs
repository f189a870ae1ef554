using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Custom slider control. Handle fill area between min range and max range.
/// </summary>
/// <seealso cref="UnityEngine.UI.Selectable" />
/// <seealso cref="UnityEngine.EventSystems.IDragHandler" />
/// <seealso cref="UnityEngine.EventSystems.IInitializePotentialDragHandler" />
public class RangeSlider : Selectable, IDragHandler, IInitializePotentialDragHandler
{
    /// <summary>
    /// Fill area.
    /// </summary>
    [SerializeField]
    private RectTransform _fillRect;

    /// <summary>
    /// Left handle.
    /// </summary>
    [SerializeField]
    private RectTransform _leftHandleRect;

    /// <summary>
    /// Right handle.
    /// </summary>
    [SerializeField]
    private RectTransform _rightHandleRect;

    /// <summary>
    /// Maximum value.
    /// </summary>
    [SerializeField]
    public float _maxValue = 1.0f;

    /// <summary>
    /// Minimum value.
    /// </summary>
    [Space]
    [SerializeField]
    public float _minValue = 0.0f;

    /// <summary>
    /// Minimum range value.
    /// </summary>
    [Space]
    [SerializeField]
    public float _rangeMinValue = 0.0f;

    /// <summary>
    /// Maximum range value.
    /// </summary>
    [SerializeField]
    public float _rangeMaxValue = 1.0f;

    /// <summary>
    /// Fires with (min, max) whenever the thumb values change, including when a range change clamps
    /// them.
    /// </summary>
    [Space]
    [SerializeField]
    public RangeSliderEvent onValueChanged = new RangeSliderEvent();

    /// <summary>
    /// Slide area.
    /// </summary>
    private RectTransform handleSlideArea;

    /// <summary>
    /// Flag indicating that the maximum thumb is being dragged.
    /// </summary>
    private bool isDraggingMax = false;

    /// <summary>
    /// Offset based on click position.
    /// </summary>
    private Vector2 offset = new Vector2();

    /// <summary>
    /// Gets or sets the rect transform used for the fill.
    /// </summary>
    /// <value>
    /// The fill rect.
    /// </value>
    public RectTransform fillRect
    {
        get { return _fillRect; }

        set
        {
            if (_fillRect == value)
            {
                return;
            }

            _fillRect = value;

            updateVisuals();
        }
    }

    /// <summary>
    /// Gets or sets the left handle.
    /// </summary>
    /// <value>
    /// The left handle.
    /// </value>
    public RectTransform leftHandleRect
    {
        get { return _leftHandleRect; }
        set
        {
            if (_leftHandleRect == value)
            {
                return;
            }

            _leftHandleRect = value;
            // The slide area is the left handle's parent. The right handle is expected to share
            // that parent.
            handleSlideArea = value == null ? null : value.parent as RectTransform;

            updateVisuals();
        }
    }

    /// <summary>
    /// Gets or sets the right handle.
    /// </summary>
    /// <value>
    /// The right handle.
    /// </value>
    public RectTransform rightHandleRect
    {
        get { return _rightHandleRect; }
        set
        {
            if (_rightHandleRect == value)
            {
                return;
            }

            _rightHandleRect = value;

            updateVisuals();
        }
    }

    /// <summary>
    /// Gets or sets the minimum range value.
    /// </summary>
    /// <value>
    /// The minimum range value.
    /// </value>
    public float rangeMinValue
    {
        get { return _rangeMinValue; }
        set
        {
            if (_rangeMinValue.Equals(value))
            {
                return;
            }

            _rangeMinValue = value;

            // Keeps rangeMin <= rangeMax by pushing the other bound along.
            if (_rangeMaxValue < _rangeMinValue)
            {
                _rangeMaxValue = _rangeMinValue;
            }

            // make sure min/max value are clamp to the range, and not pass (but not set themselves)
            set(_minValue, _maxValue);

            updateVisuals();
        }
    }

    /// <summary>
    /// Gets or sets the maximum range value.
    /// </summary>
    /// <value>
    /// The maximum range value.
    /// </value>
    public float rangeMaxValue
    {
        get { return _rangeMaxValue; }
        set
        {
            if (_rangeMaxValue.Equals(value))
            {
                return;
            }

            _rangeMaxValue = value;

            if (_rangeMinValue > _rangeMaxValue)
            {
                _rangeMinValue = _rangeMaxValue;
            }

            // make sure min/max value are clamp to the range, and not pass (but not set themselves)
            set(_minValue, _maxValue);

            updateVisuals();
        }
    }

    /// <summary>
    /// Gets or sets the minimum value.
    /// </summary>
    /// <value>
    /// The minimum value.
    /// </value>
    public float minValue
    {
        get
        {
            return _minValue;
        }
        set
        {
            // Clamping happens before the equality check. A value that clamps to the current one
            // is a no-op and raises no event.
            value = clamp(value);

            if (_minValue.Equals(value))
            {
                return;
            }

            _minValue = value;

            // Moving min past max drags max along with it, and the event reports both values.
            if (_maxValue < _minValue)
            {
                _maxValue = _minValue;
            }

            if (onValueChanged != null)
            {
                onValueChanged.Invoke(_minValue, _maxValue);
            }
            
            updateVisuals();
        }
    }

    /// <summary>
    /// Gets or sets the maximum value.
    /// </summary>
    /// <value>
    /// The maximum value.
    /// </value>
    public float maxValue
    {
        get
        {
            return _maxValue;
        }
        set
        {
            value = clamp(value);

            if (_maxValue.Equals(value))
            {
                return;
            }

            _maxValue = value;

            if (_minValue > _maxValue)
            {
                _minValue = _maxValue;
            }

            if (onValueChanged != null)
            {
                onValueChanged.Invoke(_minValue, _maxValue);
            }
            
            updateVisuals();
        }
    }

    /// <summary>
    /// Gets or sets the normalized minimum value.
    /// </summary>
    /// <value>
    /// The normalized minimum value.
    /// </value>
    public float normalizedMinValue
    {
        get
        {
            // A collapsed range reports 0 for both thumbs, so both sit at the left edge. Example:
            // range 10..20 with value 15 gives 0.5.
            if (Mathf.Approximately(rangeMinValue, rangeMaxValue))
            {
                return 0f;
            }
            return Mathf.InverseLerp(rangeMinValue, rangeMaxValue, minValue);
        }
        set
        {
            // This goes through minValue, so clamping, ordering and the event still apply.
            minValue = Mathf.Lerp(rangeMinValue, rangeMaxValue, value);
        }
    }

    /// <summary>
    /// Gets or sets the normalized maximum value.
    /// </summary>
    /// <value>
    /// The normalized maximum value.
    /// </value>
    public float normalizedMaxValue
    {
        get
        {
            if (Mathf.Approximately(rangeMinValue, rangeMaxValue))
            {
                return 0f;
            }
            return Mathf.InverseLerp(rangeMinValue, rangeMaxValue, maxValue);
        }
        set
        {
            maxValue = Mathf.Lerp(rangeMinValue, rangeMaxValue, value);
        }
    }

    /// <summary>
    /// Assign a new value to both slider thumbs.
    /// </summary>
    /// <param name="min">Minimum thumb value.</param>
    /// <param name="max">Maximum thumb value.</param>
    public void set(float min, float max)
    {
        min = clamp(min);
        max = clamp(max);

        // Raises one event for both values, and none if clamping leaves them unchanged.
        if (_minValue.Equals(min) && _maxValue.Equals(max))
        {
            return;
        }

        _minValue = min;
        _maxValue = max;

        // If min exceeds max, max is raised to min; the values are not swapped.
        if (_maxValue < _minValue)
        {
            _maxValue = _minValue;
        }

        if (onValueChanged != null)
        {
            onValueChanged.Invoke(_minValue, _maxValue);
        }
        
        updateVisuals();
    }

    /// <summary>
    /// Assign a new value to both range slider thumbs.
    /// </summary>
    /// <param name="min">Minimum range thumb value.</param>
    /// <param name="max">Maximum range thumb value.</param>
    public void setRange(float min, float max)
    {
        if (_rangeMinValue.Equals(min) && _rangeMaxValue.Equals(max))
        {
            return;
        }

        _rangeMinValue = min;
        _rangeMaxValue = max;

        if (_rangeMaxValue < _rangeMinValue)
        {
            _rangeMaxValue = _rangeMinValue;
        }

        set(_minValue, _maxValue);

        // set returns early when the thumbs did not move, but the normalized positions still
        // changed with the range, so the visuals need refreshing here.
        updateVisuals();
    }

    /// <summary>
    /// Handler for the OnDrag event.
    /// </summary>
    /// <param name="eventData">Current event data.</param>
    public virtual void OnDrag(PointerEventData eventData)
    {
        if (!mayDrag(eventData))
        {
            return;
        }

        updateDrag(eventData, eventData.pressEventCamera);
    }

    /// <summary>
    /// Raises the initialize potential drag event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        // Dragging starts on the first movement with no threshold, so the thumb follows the
        // pointer immediately.
        eventData.useDragThreshold = false;
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        // _leftHandleRect must be assigned in the inspector. Its parent defines the track that
        // updateDrag measures against.
        handleSlideArea = _leftHandleRect.parent as RectTransform;
        updateVisuals();
    }

    /// <summary>
    /// Raises the rect transform dimensions change event.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        if (!IsActive())
            return;

        updateVisuals();
    }

    /// <summary>
    /// Raises the pointer down event.
    /// </summary>
    /// <param name="eventData">Pointer event data.</param>
    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!mayDrag(eventData))
        {
            return;
        }

        // check which thumb is closer to the click position.
        float minDist = (eventData.position - new Vector2(_leftHandleRect.position.x, _leftHandleRect.position.y)).sqrMagnitude;
        float maxDist = (eventData.position - new Vector2(_rightHandleRect.position.x, _rightHandleRect.position.y)).sqrMagnitude;
        // Squared distances are enough to pick the closer thumb.
        isDraggingMax = maxDist < minDist;

        // min & max are the same? Choose a thumb based on value
        if (minValue.Equals(maxValue))
        {
            // With both thumbs at one spot, pick the one with room to move: max in the left half,
            // min otherwise.
            isDraggingMax = normalizedMinValue < 0.5f;
        }

        // Set before base.OnPointerDown so the press transition tints the thumb being dragged.
        targetGraphic = isDraggingMax ? _rightHandleRect.GetComponent<Image>() : _leftHandleRect.GetComponent<Image>();

        base.OnPointerDown(eventData);

        // click is on a thumb, update offset based on position of thumb
        RectTransform draggedHandle = isDraggingMax ? _rightHandleRect : _leftHandleRect;
        // Pressing on the thumb keeps the grab point under the cursor. Pressing on the track moves
        // the thumb to the cursor.
        if (draggedHandle != null && RectTransformUtility.RectangleContainsScreenPoint(draggedHandle, eventData.position, eventData.enterEventCamera))
        {
            Vector2 localMousePos;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(draggedHandle, eventData.position, eventData.pressEventCamera, out localMousePos))
            {
                offset = localMousePos;
            }
        }
        else
        {
            updateDrag(eventData, eventData.pressEventCamera);
        }
    }

    /// <summary>
    /// Return true if dragging is allowed.
    /// </summary>
    /// <param name="eventData">Pointer event data.</param>
    /// <returns>True when dragging is allowed.</returns>
    private bool mayDrag(PointerEventData eventData)
    {
        return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
    }

    /// <summary>
    /// Update dragging values based on current mouse position.
    /// </summary>
    /// <param name="eventData">Pointer event data.</param>
    /// <param name="cam">Camera.</param>
    private void updateDrag(PointerEventData eventData, Camera cam)
    {
        if (handleSlideArea == null)
        {
            return;
        }

        // A zero-width track would divide by zero below.
        if (handleSlideArea.rect.size.x <= 0)
        {
            return;
        }

        Vector2 localCursor;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(handleSlideArea, eventData.position, cam, out localCursor))
        {
            return;
        }

        // Shifts from pivot-relative to left-edge-relative coordinates. Example: a track 200 wide,
        // cursor 50 from its left edge and no offset gives 0.25.
        localCursor -= handleSlideArea.rect.position;

        float normalizedValue = Mathf.Clamp01((localCursor - offset).x / handleSlideArea.rect.size.x);

        if (isDraggingMax)
        {
            normalizedMaxValue = normalizedValue;
        }
        else
        {
            normalizedMinValue = normalizedValue;
        }
    }

    /// <summary>
    /// Updates the thumb and fill sizes.
    /// </summary>
    private void updateVisuals()
    {
        // Each handle is anchored to a single x at its normalized value and stretches over the
        // full height.
        Vector2 anchorMin = Vector2.zero;
        Vector2 anchorMax = Vector2.one;

        // update left thumb size
        anchorMin.x = anchorMax.x = normalizedMinValue;
        if (_leftHandleRect != null)
        {
            _leftHandleRect.anchorMin = anchorMin;
            _leftHandleRect.anchorMax = anchorMax;
        }

        // update right thumb size
        anchorMin.x = anchorMax.x = normalizedMaxValue;
        if (_rightHandleRect != null)
        {
            _rightHandleRect.anchorMin = anchorMin;
            _rightHandleRect.anchorMax = anchorMax;
        }

        // update fill size
        if (_fillRect != null)
        {
            // The fill keeps its own vertical anchors; only x follows the thumbs.
            anchorMin = _fillRect.anchorMin;
            anchorMax = _fillRect.anchorMax;
            anchorMin.x = normalizedMinValue;
            anchorMax.x = normalizedMaxValue;

            _fillRect.anchorMin = anchorMin;
            _fillRect.anchorMax = anchorMax;
        }
    }

    /// <summary>
    /// Limit a value between min range and max range.
    /// </summary>
    /// <param name="value">Value to clamp.</param>
    /// <returns>The clamped value.</returns>
    private float clamp(float value)
    {
        // Relies on rangeMin <= rangeMax, which the setters above maintain.
        return Mathf.Clamp(value, _rangeMinValue, _rangeMaxValue);
    }
    
    /// <summary>
    /// Events to use when the range value change.
    /// </summary>
    [Serializable]
    public class RangeSliderEvent : UnityEvent<float, float>
    {}
}
