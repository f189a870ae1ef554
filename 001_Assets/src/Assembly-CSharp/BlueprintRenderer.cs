/*
 * Renders a top-down outline image of one object with the camera on this GameObject and feeds it
 * to a quad material. Assigning blueprintObject fits the orthographic camera and a temporary
 * render texture to the object's bounds. Each frame the camera renders with a replacement shader
 * while the object sits on layer 19, and the result is filtered and dilated in place.
 * getBlueprintQuadInstance returns a quad covering the same area that shows this texture.
 */
using UnityStandardAssets.ImageEffects;
using System.Linq;
using UnityEngine.UI;
using Hjg.Pngcs.Chunks;
using Hjg.Pngcs;
using UnityEngine;
using System.Runtime.CompilerServices;
using UnityStandardAssets.ImageEffects;

public class BlueprintRenderer : MonoBehaviour {

	public Material blueprintMaterial;
	public Material blueprintDilateMaterial;
	public Material blueprintQuadMaterial;
	public Material replacementMaterial;

	private Camera blueprintCamera;

    private GameObject __blueprintObject;
    public GameObject blueprintObject {
        get {
            return __blueprintObject;
        }
        // Uses blueprintCamera, so it can only be assigned after Awake has run.
        set {
            __blueprintObject = value;
		    objectBounds = __blueprintObject.GetRecursiveBounds();
		    
            float greaterSize = Mathf.Max(objectBounds.size.x, objectBounds.size.z);
            
		    blueprintCamera.orthographicSize = greaterSize / 2f;

		    // Gives about 300 pixels per 4 world units, capped at 1024; an 8-unit object gets 600,
		    // and a 20-unit one gets 1500, capped to 1024.
		    int textureSize = Mathf.Min(1024, (int) (greaterSize / 4f * 300f));
		    renderTexture = RenderTexture.GetTemporary(textureSize, textureSize, 24);

		    blueprintQuadMaterial.SetTexture("_MainTex", renderTexture);

		    // The camera sits 5 units above the top of the bounds, and a far plane of height plus
		    // 5 reaches exactly the bottom, so nothing below the object is drawn.
		    blueprintCamera.transform.position = objectBounds.center + blueprintObject.transform.up * (objectBounds.size.y / 2f + 5f);
		    blueprintCamera.transform.rotation = Quaternion.LookRotation(Vector3.down, blueprintObject.transform.forward);
		    blueprintCamera.transform.parent = blueprintObject.transform;
		    blueprintCamera.targetTexture = renderTexture;
		    blueprintCamera.farClipPlane = objectBounds.size.y + 5f;

		    // slightly shrink the far clip plane to prevent FlatRides being rendered
            if (__blueprintObject.GetComponent<FlatRide>() != null) {
                blueprintCamera.farClipPlane -= 0.3f;
            }
        }
    }

    private int originalLayer;
	private Bounds objectBounds;
	private RenderTexture renderTexture;

	public BlueprintRenderer() {
		
	}

	private void Awake() {
		blueprintCamera = GetComponent<Camera>();
		// An empty replacement tag makes every object this camera draws use the replacement
		// shader.
		blueprintCamera.SetReplacementShader(replacementMaterial.shader, string.Empty);
		blueprintCamera.depthTextureMode = DepthTextureMode.Depth;
	}

    private void OnPreCull(){
		originalLayer = blueprintObject.layer;
		// Restored in OnPostRender, so the object is on layer 19 only while this camera renders.
		blueprintObject.SetLayerRecursively(19);
	}

	private void OnPostRender() {
		blueprintObject.SetLayerRecursively(originalLayer);
	}

    private void Update() {
    	updateBlueprint();
    }

    private void OnDestroy() {
		RenderTexture.ReleaseTemporary(renderTexture);
	}
	
	private void updateBlueprint() {

        blueprintCamera.Render();

        RenderTexture rt2 = RenderTexture.GetTemporary(renderTexture.width, renderTexture.height, renderTexture.depth, renderTexture.format);

        Graphics.Blit(renderTexture, rt2, blueprintMaterial);
        // The camera image goes through blueprintMaterial into the temporary texture and is
        // dilated back into renderTexture.
        Graphics.Blit(rt2, renderTexture, blueprintDilateMaterial);

        RenderTexture.ReleaseTemporary(rt2);

        // just dilate even more to cover 'round corners'
        rt2 = RenderTexture.GetTemporary(renderTexture.width, renderTexture.height, renderTexture.depth, renderTexture.format);

        Graphics.Blit(renderTexture, rt2, blueprintDilateMaterial);
        Graphics.Blit(rt2, renderTexture);

        RenderTexture.ReleaseTemporary(rt2);
    }

    public GameObject getBlueprintQuadInstance() {
    	float greaterSize = Mathf.Max(objectBounds.size.x, objectBounds.size.z);

    	GameObject go = new GameObject();
		MeshRenderer r = go.AddComponent<MeshRenderer>();
		r.material = blueprintQuadMaterial;
		r.sortingOrder = -3;
		MeshFilter f = go.AddComponent<MeshFilter>();
		f.mesh = Utility.BuildQuad(greaterSize, greaterSize);

		updateBlueprint();

		return go;
    }
}
