/*
 * Sets the preferred height to the tallest height seen so far, so the element never shrinks back,
 * capped at 40% of the screen height. Zero or negative heights are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class DescriptionMinSize : MonoBehaviour
{
	private RectTransform rectTransform;

	private LayoutElement layoutElement;

	private float requiredSize;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		layoutElement = GetComponent<LayoutElement>();
	}

	private void LateUpdate()
	{
		if (rectTransform.rect.height <= 0f)
		{
			return;
		}
		requiredSize = Mathf.Max(requiredSize, rectTransform.rect.height);
		if (requiredSize > (float)Screen.height * 0.4f)
		{
			layoutElement.preferredHeight = (float)Screen.height * 0.4f;
		}
		else
		{
			layoutElement.preferredHeight = requiredSize;
		}
	}
}
