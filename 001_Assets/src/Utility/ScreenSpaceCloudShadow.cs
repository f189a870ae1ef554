using UnityEngine;

// Image effect on the camera darkening the scene with drifting cloud shadows: cloudiness 0 is a clear sky, 1 overcast.
public class ScreenSpaceCloudShadow : MonoBehaviour
{
    public Material material;

    public Vector2 windSpeed = new Vector2(0.01f, 0.005f);

    [Range(0f, 1f)]
    public float cloudiness;

    private Vector2 offset;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        offset += windSpeed * Time.deltaTime;
        material.SetFloat("_Cloudiness", cloudiness);
        material.SetVector("_Offset", offset);
        Graphics.Blit(source, destination, material);
    }
}
