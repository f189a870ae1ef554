/*
 * Binds the control options panel to Settings.Instance. OnEnable copies the three camera speeds
 * into their sliders and rebuilds the key rebinding list, Start sets the toggles once, and the
 * public handlers write each change back to Settings. The rebinding list is built from
 * InputManager's key groups and registered mappings: one header for each group that has mappings,
 * then an "Other" section for mappings with no group. Every created entry is subscribed to
 * OnKeySet, which lets one rebind clear the same key from the other entries, and OnDisable removes
 * those subscriptions.
 */
namespace Parkitect.UI
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class ControlSettingsTab : MonoBehaviour
	{
		[SerializeField]
		private Toggle edgeScrollingToggle;
		
		[SerializeField]
		private Toggle lockCursorToggle;

		[SerializeField]
		private Toggle cameraSnapRotationToggle;
		
		[SerializeField]
		private Toggle cameraFreeRotationToggle;

		[SerializeField]
		private Toggle cameraSnapDefaultToggle;
		
		[SerializeField]
		private Toggle cameraSnapIsoToggle;

		[SerializeField]
		private Slider panSpeedSlider;
		
		[SerializeField]
		private Text panSpeedSliderValueLabel;

		[SerializeField]
		private Slider zoomSpeedSlider;

		[SerializeField]
		private Text zoomSpeedSliderValueLabel;

		[SerializeField]
		private Slider cameraRotationSpeedSlider;

		[SerializeField]
		private Text cameraRotationSpeedSliderValueLabel;
		
		[SerializeField]
		private RectTransform keyRebindingContent;

		[SerializeField]
		private List<KeyRebindEntry> keyRebindEntries = new List<KeyRebindEntry>();

		private void OnEnable()
		{
			this.panSpeedSlider.value = Settings.Instance.cameraPanSpeed;
			this.zoomSpeedSlider.value = Settings.Instance.cameraZoomSpeed;
			this.cameraRotationSpeedSlider.value = Settings.Instance.cameraRotationSpeed;

			// Destroy is deferred to the end of the frame, so the old rows are still children
			// while new ones are appended. Clearing the list keeps the old rows out of OnKeySet.
			foreach (Transform child in this.keyRebindingContent)
			{
				Destroy(child.gameObject);
			}
			this.keyRebindEntries.Clear();

			bool first = false;

			foreach (KeyGroup keyGroup in InputManager.Instance.getKeyGroups())
			{
				// Reset for each group so a header is created just before the group's first
				// matching mapping; a group with no mappings gets no header.
				first = false;

				foreach (KeyMapping keyMapping in InputManager.Instance.getRegisteredKeyMappings())
				{
					// Every registered mapping is scanned for each group, so rows follow the order
					// of getKeyGroups rather than registration order.
					if (keyMapping.keyGroupIdentifier != keyGroup.keyGroupIdentifier)
						continue;

					if (!first)
					{
						GameObject header = Instantiate(UIAssetManager.Instance.keyRebindGroupHeaderEntryGO);
						header.GetComponent<Text>().text = I18N.GetString(keyGroup.keyGroupName);
						header.transform.SetParent(this.keyRebindingContent, false);
						first = true;
					}

					this.addKeyRebindEntry(keyMapping);
				}
			}

			first = false;

			// This second pass lists mappings with a null or empty group identifier under one
			// "Other" header. A mapping whose non-empty identifier matches no group appears in
			// neither pass.
			foreach (KeyMapping keyMapping in InputManager.Instance.getRegisteredKeyMappings())
			{
				if (!string.IsNullOrEmpty(keyMapping.keyGroupIdentifier))
					continue;

				if (!first)
				{
					GameObject header = Instantiate(UIAssetManager.Instance.keyRebindGroupHeaderEntryGO);
					header.GetComponent<Text>().text = I18N.GetString("Other");
					header.transform.SetParent(this.keyRebindingContent, false);
					first = true;
				}

				this.addKeyRebindEntry(keyMapping);
			}
		}

		private void OnDisable()
		{
			foreach (KeyRebindEntry entry in this.keyRebindEntries)
			{
				// Entries stay alive until the next OnEnable destroys them; unsubscribing here
				// stops them calling back into a disabled tab.
				entry.onKeySet -= this.OnKeySet;
			}
		}

		/// <summary>
		/// Runs once, after the first OnEnable, so the toggles are set from Settings only on first
		/// display.
		/// </summary>
		private void Start()
		{
			this.edgeScrollingToggle.isOn = Settings.Instance.controlsEdgeScrolling;
			this.lockCursorToggle.isOn = Settings.Instance.controlsLockCursor;
			
			if (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.SNAP)
			{
				this.cameraSnapRotationToggle.isOn = true;
			}
			else if (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.FREE)
			{
				this.cameraFreeRotationToggle.isOn = true;
			}

			// This is an exact float comparison: only a stored angle of exactly 45 selects the iso
			// toggle. Any other value, including the 26.57 written by the default handler, selects
			// the default toggle.
			if (Settings.Instance.cameraRotationSnapAngle == 45f)
			{
				this.cameraSnapIsoToggle.isOn = true;
			}
			else
			{
				this.cameraSnapDefaultToggle.isOn = true;
			}
		}

		private void addKeyRebindEntry(KeyMapping keyMapping)
		{
			var instance = Instantiate(UIAssetManager.Instance.keyRebindEntryGO);
			instance.setKeyIdentifier(keyMapping.keyIdentifier);
			instance.transform.SetParent(this.keyRebindingContent, false);

			instance.onKeySet += this.OnKeySet;
			this.keyRebindEntries.Add(instance);
		}

		/// <summary>
		/// Raised by any entry when a key is assigned. Every entry, the sender included, is passed
		/// the key through resetKeyIfEquals.
		/// </summary>
		private void OnKeySet(KeyCode key)
		{
			foreach (KeyRebindEntry entry in this.keyRebindEntries)
			{
				entry.resetKeyIfEquals(key);
			}
		}

		public void onEdgeScrollingChanged(bool value)
		{
			Settings.Instance.controlsEdgeScrolling = value;
		}
		
		public void onCursorLockChanged(bool value)
		{
			Settings.Instance.changeLockCursor(value);
		}

		public void onCameraSnapRotationChanged(bool value)
		{
			// Radio-style pair: only the toggle being turned on writes the mode, so the off event
			// from the other toggle changes nothing.
			if (value)
			{
				Settings.Instance.cameraRotationMode = Settings.CameraRotationMode.SNAP;
			}
		}

		public void onCameraFreeRotationChanged(bool value)
		{
			if (value)
			{
				Settings.Instance.cameraRotationMode = Settings.CameraRotationMode.FREE;
			}
		}

		public void onCameraSnapAngleDefaultChanged(bool value)
		{
			if (value)
			{
				Settings.Instance.changeCameraRotationSnapAngle(26.57f);
			}
		}

		public void onCameraSnapAngleIsoChanged(bool value)
		{
			if (value)
			{
				Settings.Instance.changeCameraRotationSnapAngle(45.0f);
			}
		}

		public void onPanSpeedValueChanged(float value)
		{
			// Rounded to one decimal before storing and labelling; for example, a slider at 2.46
			// stores and shows 2.5.
			value = (float) Math.Round(value, 1);
			Settings.Instance.cameraPanSpeed = value;
			this.panSpeedSliderValueLabel.text = value.ToString();
		}

		public void onZoomSpeedValueChanged(float value)
		{
			value = (float) Math.Round(value, 1);
			Settings.Instance.cameraZoomSpeed = value;
			this.zoomSpeedSliderValueLabel.text = value.ToString();
		}

		public void onRotationSpeedValueChanged(float value)
		{
			value = (float) Math.Round(value, 1);
			Settings.Instance.cameraRotationSpeed = value;
			this.cameraRotationSpeedSliderValueLabel.text = value.ToString();
		}
	}
}
