/*
 * Passes each frame through unchanged, keeping the source as depthTexture when rendering into a
 * target texture and clearing it when rendering to the screen.
 */
using UnityEngine;

public class SaveDepthImageEffect : MonoBehaviour
{
	public RenderTexture depthTexture { get; private set; }

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (!(destination == null))
		{
			depthTexture = source;
			Graphics.Blit(source, destination);
		}
		else
		{
			depthTexture = null;
			Graphics.Blit(source, destination);
		}
	}
}
