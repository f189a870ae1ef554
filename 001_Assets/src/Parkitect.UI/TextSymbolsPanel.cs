/*
 * Turns every child button into a key that appends its label text to the input field. Each label
 * is read once, in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TextSymbolsPanel : MonoBehaviour
	{
		[SerializeField]
		private InputField textInput;

		public TextSymbolsPanel()
		{
		}

		private void Awake()
		{
			Button[] componentsInChildren = base.GetComponentsInChildren<Button>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Button button = componentsInChildren[i];
				string buttonText = button.GetComponentInChildren<Text>().text;
				button.onClick.AddListener(() => this.textInput.text += buttonText);
			}
		}
	}
}
