using UnityEngine;
using UnityEngine.UI;

// One hint shown by the Tutorial.
public class TutorialEntry : MonoBehaviour
{
	[SerializeField]
	private Text messageText;

	public RectTransform rectTransform
	{
		get { return (RectTransform)transform; }
	}

	public void setMessage(string message)
	{
		messageText.text = message;
	}
}
