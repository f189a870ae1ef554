/*
 * Shows the tutorial message with this identifier while the object is enabled, and hides it when
 * disabled.
 */
using UnityEngine;

public class ShowTutorialMessage : MonoBehaviour
{
	public string messageIdentifier;

	private void OnEnable()
	{
		Tutorial.Instance.setVisible(messageIdentifier, true);
	}

	private void OnDisable()
	{
		Tutorial.Instance.setVisible(messageIdentifier, false);
	}
}
