/*
 * Single-name rename dialog. setName prefills the field unless the name is null or empty, and
 * confirm reports the field text to any listeners, then closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class RenameWindow : UIWindow {
		[SerializeField] private InputField nameInput;

		public delegate void OnConfirmedHandler(string name);

		public event OnConfirmedHandler OnConfirmed;

		public void setName(string name) {
			if(string.IsNullOrEmpty(name))
				return;
			
			nameInput.text = name;
		}

		public void close() {
			windowFrame.close();
		}

		public void confirm() {
			if(OnConfirmed != null) {
				OnConfirmed(nameInput.text);
			}

			close();
		}
	} 
}
