/*
 * Recolors renderers under a transform by writing up to four custom colors into each renderer's
 * property block. It skips renderers that belong to a nested custom colors component, and caches
 * for each material whether its shader can be recolored. The file also holds math helpers for
 * normally distributed samples and rounding to multiples.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class CustomColorsUtility {

	private static Dictionary<Material,bool> recolorableMaterialsCache = new Dictionary<Material, bool>();

	private static MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

	private static int[] colorNameIDs;

	public static void recursiveApply(Color[] colors, Transform toTransform, bool forceApplyToAllMaterials) {

		if (colors == null || colors.Length <= 0 || toTransform == null) {
			return;
		}

		// The IDs for _CustomColor1 to _CustomColor4 are looked up once; colors[i] goes to
		// _CustomColor(i+1).
		if (colorNameIDs == null) {
			colorNameIDs = new int[4];
			for (int i = 0; i < colorNameIDs.Length; i++) {
				colorNameIDs[i] = Shader.PropertyToID("_CustomColor"+(i+1));
			}
		}

		foreach (var skinnedMeshRenderer in toTransform.GetComponentsInChildren<Renderer>()) {
			
			var customColors = skinnedMeshRenderer.GetComponentInParent<CustomColorsAbstract>();
			
			// if the found customcolors is deeper down, skip, since it will be handled separately.
			if (customColors != null && customColors.transform != toTransform && customColors.transform.IsChildOf(toTransform)) {
				continue;
			}
			
			apply(colors, skinnedMeshRenderer,forceApplyToAllMaterials);
		}
		
	}
	
	private static void apply(Color[] colors, Renderer renderer, bool forceApplyToAllMaterials) {
		Material[] materials = renderer.sharedMaterials;
		bool applyColors = false;

		// A renderer qualifies if any non-null material is recolorable, or if it has any non-null
		// material when forced. One match is enough, because the colors go into a single block per
		// renderer.
		for (int i = 0; i < materials.Length; i++) {
			if (materials[i] == null) {
				continue;
			}

			if (forceApplyToAllMaterials == false && isRecolorableShader(materials[i]) == false) {
				continue;
			}
			
			applyColors = true;
			break;
		}

		if (applyColors) {
			// Reading the current block first keeps properties already set on this renderer; the
			// same static block is reused for every renderer.
			renderer.GetPropertyBlock(materialPropertyBlock);
			for (int i = 0; i < colors.Length; i++) {
				materialPropertyBlock.SetColor(colorNameIDs[i], colors[i]);
			}
			renderer.SetPropertyBlock(materialPropertyBlock);
		}
	}

	private static bool isRecolorableShader(Material material) {

		// A shader counts as recolorable when its name contains CustomColor; the result is stored
		// per material, so the name is checked once per material.
		if (!recolorableMaterialsCache.ContainsKey(material)) {
			recolorableMaterialsCache.Add(material, material.shader.name.Contains("CustomColor"));
		}

		return recolorableMaterialsCache[material];
	}

}

public class MathUtility {
	
	//https://stackoverflow.com/a/218600 - returns value with a normal distribution with (mean, standard deviation)
	public static float boxMuller(float mean, float dev) {
		float uniformSample1 = Random.value;
		float uniformSample2 = Random.value;

		float standardNormalSample = Mathf.Sqrt(-2.0f * Mathf.Log(uniformSample1)) * Mathf.Sin(2.0f * Mathf.PI * uniformSample2);
		float scaledSample = mean + dev * standardNormalSample;
		return scaledSample;
	}

	// round to nearest float
	public static float roundToNearest(float value, float delta) {
		// The value is divided into steps, rounded and scaled back: 7.3 with delta 0.5 gives 14.6,
		// rounded to 15, so 7.5; floor and ceil below give 7 and 7.5.
		return Mathf.Round(value / delta) * delta;
	}

	// rounds down to the nearest multiple
	public static float floorToNearest(float value, float delta) {
		return Mathf.Floor(value / delta) * delta;
	}

	// rounds up to the nearest multiple
	public static float ceilToNearest(float value, float delta) {
		return Mathf.Ceil(value / delta) * delta;
	}

	// round to nearest int
	public static int roundToNearest(int value, int delta) {
		// Mathf.RoundToInt rounds halves to even, so 5 with delta 2 gives 2.5, rounded to 2, so 4.
		return Mathf.RoundToInt( (float) value / delta) * delta;
	}

}
