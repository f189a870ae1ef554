/*
 * Draws the installed mod list and the open mod's own settings with Unity's immediate-mode GUI,
 * placed over two RectTransforms of the uGUI layout. Each OnGUI pass lists every ModManager entry
 * with an enable toggle, and mods that implement IModSettings get a Settings button that makes
 * them the opened mod. When the opened mod changes during a pass, the previous one gets
 * onSettingsClosed and the new one gets onSettingsOpened before its onDrawSettingsUI runs. Each
 * mod callback is wrapped so an exception is logged instead of breaking the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ModsSettingsTab : MonoBehaviour
	{
		[SerializeField] private RectTransform openedSettingsPanel;
		[SerializeField] private RectTransform settingsPanelContent;

		[SerializeField] private Toggle disableAllMods;

		private RectTransform rectTransform;

		private Vector2 modListScrollPosition;
		private Vector2 modSettingsScrollPosition;

		private IMod openedMod;
		private IModSettings openedModSettings;

		/// <summary>
		/// A 1x1 white texture used as the background of rectStyle, tinted through GUI.color in
		/// renderLine to draw separators.
		/// </summary>
		private Texture2D rectTexture;
		private GUIStyle rectStyle;

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();

			rectTexture = new Texture2D(1, 1);
			rectTexture.SetPixel(0, 0, Color.white);
			rectTexture.Apply();
				
			rectStyle = new GUIStyle();
			rectStyle.normal.background = rectTexture;
		}

		private void OnEnable()
		{
			openedSettingsPanel.gameObject.SetActive(false);
			
			disableAllMods.isOn = Settings.Instance.disableAllMods;
		}
		
		private void OnGUI()
		{
			GUI.skin = ScriptableSingleton<UIAssetManager>.Instance.guiSkin;

			// Apply DPI scaling to fix OnGUI for large resolution / high DPI monitors
			float dpi = Screen.dpi;
			// E.g. 144 DPI passes 2 to DPIHelper.scaleDPI, and the result scales x and y of
			// GUI.matrix.
			if (Mathf.Approximately(dpi, 0))
				dpi = 72; // assume 72 if we didn't get a valid DPI value
			float scale = DPIHelper.scaleDPI(dpi / 72f);
			GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(scale, scale, 1.0f));

			// Snapshot taken before the list is drawn, so a Settings click during this pass is
			// detected further down by comparison.
			IModSettings cachedOpenedModSettings = openedModSettings;
			IList<ModManager.ModEntry> modEntries = ModManager.Instance.getModEntries();
			
			Vector3[] corners = new Vector3[4];
			// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right. The
			// top-left y is flipped because GUI y grows downward from the screen top, and the size
			// is top-right minus bottom-left; both are divided by scale because GUI.matrix scales
			// everything drawn after it.
			rectTransform.GetWorldCorners(corners);
			Vector3 topLeft = corners[1];
			topLeft.y = Screen.height - topLeft.y;
			GUILayout.BeginArea(new Rect(topLeft/scale, (corners[2]-corners[0])/scale));
			
			modListScrollPosition = GUILayout.BeginScrollView(modListScrollPosition);

			GUILayout.BeginVertical();
			for (int i = 0; i < modEntries.Count; i++)
			{
				IMod mod = modEntries[i].mod;
				
				GUILayout.BeginHorizontal();
				bool oldEnabled = modEntries[i].isActive();
				
				bool enabled = GUILayout.Toggle(oldEnabled, GUIContent.none,GUILayout.ExpandWidth(false));
				
				GUILayout.Label(mod.Name);

				IModSettings modSettings = mod as IModSettings;
				if (modSettings != null)
				{
					if (GUILayout.Button(I18N.GetString("Settings"), GUILayout.ExpandWidth(false)))
					{
						openedMod = mod;
						openedModSettings = modSettings;
					}
				}
				GUILayout.EndHorizontal();
				
				GUILayout.Space(4);
				
				GUILayout.Label(mod.Description);
				
				renderLine(1, Color.white);

				// Applied after the row is drawn, and setActive is called only when the user
				// flipped the toggle.
				if(enabled != oldEnabled)
					modEntries[i].setActive(enabled);
			}

			if (modEntries.Count == 0)
				GUILayout.Label(I18N.GetString("No mods installed."));
			
			GUILayout.EndVertical();
			
			GUILayout.EndScrollView();
			
			GUILayout.EndArea();
			
			
			corners = new Vector3[4];
			settingsPanelContent.GetWorldCorners(corners);
			topLeft = corners[1];
			topLeft.y = Screen.height - topLeft.y;
			GUILayout.BeginArea(new Rect(topLeft/scale, (corners[2]-corners[0])/scale));

			// A newly opened mod starts with its settings scrolled to the top.
			if (openedModSettings != cachedOpenedModSettings)
			{
				modSettingsScrollPosition = Vector2.zero;

				if (cachedOpenedModSettings != null)
				{
					try
					{
						cachedOpenedModSettings.onSettingsClosed();
					}catch(Exception e){
						Debug.LogError("Couldn't close mod settings - " + e);
					}
				}
				
				try
				{
					openedModSettings.onSettingsOpened();
				}catch(Exception e){
					Debug.LogError("Couldn't open settings for mod " + openedMod.Name + " - " + e);
				}
			}

			// The backing panel is visible only while some mod's settings are open.
			openedSettingsPanel.gameObject.SetActive(openedModSettings != null);
			
			if (openedModSettings != null)
			{
				modSettingsScrollPosition = GUILayout.BeginScrollView(modSettingsScrollPosition);
				GUILayout.BeginVertical();
				
				try
				{
					openedModSettings.onDrawSettingsUI();
				}catch(Exception e){
					Debug.LogError("Couldn't render settings for mod " + openedMod.Name + " - " + e);
				}
				GUILayout.EndVertical();
				GUILayout.EndScrollView();
			}
			GUILayout.EndArea();
		}

		private void OnDisable()
		{
			if (openedModSettings != null)
			{
				try
				{
					openedModSettings.onSettingsClosed();
				}catch(Exception e){
					Debug.LogError("Couldn't close mod settings - " + e);
				}
			}

			openedModSettings = null;
			openedMod = null;
		}
		
		
		private void renderLine(float height, Color color)
		{
			Color storedColor = GUI.color;
			GUI.color = color;
			GUILayout.Box(GUIContent.none, rectStyle, GUILayout.Height(height));
			GUI.color = storedColor;
		}

		/// <summary>
		/// Returns when the value already matches Settings, so OnEnable setting isOn to the stored
		/// value doesn't trigger a disable or enable.
		/// </summary>
		public void onDisableAllModsChanged(bool enabled)
		{
			if(Settings.Instance.disableAllMods == enabled)
				return;

			Settings.Instance.disableAllMods = enabled;

			if (enabled)
				ModManager.Instance.triggerDisable();
			else
				ModManager.Instance.triggerEnable();
		}
	}
}
