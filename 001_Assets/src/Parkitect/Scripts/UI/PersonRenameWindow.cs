/*
 * Collects a first name, nickname and last name. setName fills the three fields, and confirm
 * passes their current text to any OnConfirmed listeners before closing the window, which also
 * closes when no one listens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class PersonRenameWindow : UIWindow {
		[SerializeField] private InputField firstNameInput;
		[SerializeField] private InputField nicknameInput;
		[SerializeField] private InputField lastNameInput;

		public delegate void OnConfirmedHandler(string firstName, string nickname, string lastName);
		public event OnConfirmedHandler OnConfirmed;

		public void setName(string firstName, string nickname, string lastName) {
			firstNameInput.text = firstName;
			nicknameInput.text = nickname;
			lastNameInput.text = lastName;
		}

		public void close() {
			windowFrame.close();
		}

		public void confirm() {
			if(OnConfirmed != null) {
				OnConfirmed(firstNameInput.text, nicknameInput.text, lastNameInput.text);
			}
			close();
		}
	} 
}
