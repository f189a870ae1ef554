/*
 * Drives a full-screen effect for the statistics view, passing two progress values (colour and
 * shockwave) to the effect material every frame. Calls to enable and disable are counted, so
 * overlapping users share one effect. The first enable swaps the listed materials to their
 * replacement shaders and fades in. Later enables only replay the shockwave. The last disable
 * restores the shaders and fades out, and the component then switches itself off.
 */
using System.Collections;
using UnityEngine;

using UnityStandardAssets.ImageEffects;

/// <summary>
/// Provides post effect image to be used during the statistics view.
/// </summary>
public class StatsViewImageEffect : ImageEffectBase
{
    /// <summary>
    /// When the effect is turned on, the original shaders of the materials are replaced with the ones defined in this list.
    /// </summary>
    public ShaderReplacement[] replacedShaders;
    /// <summary>
    /// Sound to be played when effect is initialized.
    /// </summary>
    public FabricEvent turnOnSound;
    /// <summary>
    /// Sound to be played when effect is terminated.
    /// </summary>
    public FabricEvent turnOffSound;

    /// <summary>
    /// Progress values from 0 to 1 read by the shader. They rise at 1.2 per second (about 0.83 s to
    /// full) and fall at 5 per second (0.2 s).
    /// </summary>
    private float tColor;
    private float tShockwave;
    /// <summary>
    /// Number of enable calls not yet matched by disable. Shaders are swapped and restored only
    /// when it crosses zero.
    /// </summary>
    private int enabledEffects;
    private Camera effectCamera;
    private SaveDepthImageEffect saveDepthImageEffect;

    /// <summary>
    /// Pairs a material with the shader it uses while the effect is on, and remembers the
    /// material's own shader so it can be put back.
    /// </summary>
    [System.Serializable]
    public class ShaderReplacement
    {
        public Material material;
        public Shader replacementShader;

        private Shader replacedShader;

        public void apply()
        {
            // The original shader is cached only once, so a repeated apply does not overwrite it
            // with the replacement shader already on the material.
            if (replacedShader == null)
            {
                replacedShader = material.shader;
            }
            material.shader = replacementShader;
        }

        public void revert()
        {
            material.shader = replacedShader;
        }
    }

    private void Awake()
    {
        effectCamera = GetComponent<Camera>();
        saveDepthImageEffect = GetComponent<SaveDepthImageEffect>();
    }

    /// <summary>
    /// Turns the effect on (does nothing if effect is already on).
    /// </summary>
    public void enable()
    {
        // StopAllCoroutines cancels any fade-out still running, so that fade-out cannot switch the
        // component off after this enable.
        if (enabledEffects <= 0)
        {
            foreach (ShaderReplacement replacement in replacedShaders)
            {
                replacement.apply();
            }
            enabled = true;
            StopAllCoroutines();
            CancelInvoke();
            StartCoroutine(animateEnableColor());
            StartCoroutine(animateEnableShockwave());
        }
        else
        {
            StartCoroutine(animateEnableShockwave());
        }
        // The on sound plays for every enable, while disable plays the off sound only when the
        // last user leaves.
        Fabric.EventManager.Instance.PostEvent(turnOnSound.name);
        enabledEffects++;
    }

    private IEnumerator animateEnableColor()
    {
        tColor = 0;
        while (tColor < 1)
        {
            // Unscaled time keeps the fade moving even when the time scale is zero.
            tColor = Mathf.Clamp01(tColor + Time.unscaledDeltaTime * 1.2f);
            yield return null;
        }
    }

    private IEnumerator animateEnableShockwave()
    {
        tShockwave = 0;
        while (tShockwave < 1)
        {
            tShockwave = Mathf.Clamp01(tShockwave + Time.unscaledDeltaTime * 1.2f);
            yield return null;
        }
    }

    /// <summary>
    /// Turns the effect off (does nothing if effect is already off).
    /// </summary>
    public void disable()
    {
        enabledEffects--;
        if (enabledEffects <= 0)
        {
            foreach (ShaderReplacement replacement in replacedShaders)
            {
                replacement.revert();
            }
            StopAllCoroutines();
            CancelInvoke();
            StartCoroutine(animateDisableColor());
            StartCoroutine(animateDisableShockwave());
            Fabric.EventManager.Instance.PostEvent(turnOffSound.name);
        }
    }

    private IEnumerator animateDisableColor()
    {
        tColor = 1;
        while(tColor > 0)
        {
            tColor = Mathf.Clamp01(tColor - Time.unscaledDeltaTime * 5.0f);
            yield return null;
        }

        // Either fade that ends with both values at zero turns the component off, which stops
        // OnRenderImage from being called.
        if (tColor <= 0 && tShockwave <= 0)
        {
            setDisabled();
        }
    }

    private IEnumerator animateDisableShockwave()
    {
        tShockwave = 1;
        while (tShockwave > 0)
        {
            tShockwave = Mathf.Clamp01(tShockwave - Time.unscaledDeltaTime * 5.0f);
            yield return null;
        }

        if (tColor <= 0 && tShockwave <= 0)
        {
            setDisabled();
        }
    }

    private void setDisabled()
    {
        enabled = false;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        material.SetFloat("ProgressColor", tColor);
        material.SetFloat("ProgressShockwave", tShockwave);

        // With no saved depth texture, or with anti-aliasing on the forward path, the effect is a
        // single blit through the material with no depth buffer.
        if (saveDepthImageEffect.depthTexture == null || QualitySettings.antiAliasing > 0 && effectCamera.actualRenderingPath == RenderingPath.Forward)
        {
            Graphics.Blit(source, destination, material);
            return;
        }

        // A null destination means the screen, so a temporary texture of the source size is used
        // as a colour target that can be paired with the saved depth buffer.
        RenderTexture renderTexture = destination;
        if (destination == null)
        {
            renderTexture = RenderTexture.GetTemporary(source.width, source.height);
        }
        // The scene image is copied first, so pixels the quad does not write keep their original
        // colour.
        Graphics.Blit(source, renderTexture);

        RenderBuffer colorBuffer = renderTexture.colorBuffer;
        RenderBuffer depthBuffer = saveDepthImageEffect.depthTexture.depthBuffer;
        // Binding the saved depth buffer alongside this colour buffer lets pass 0 draw against the
        // scene's depth.
        Graphics.SetRenderTarget(colorBuffer, depthBuffer);
        material.SetTexture("_MainTex", source);
        renderFullScreenQuad(material, 0);

        if (destination == null)
        {
            Graphics.Blit(renderTexture, destination);
            RenderTexture.ReleaseTemporary(renderTexture);
        }
    }

    // From http://forum.unity.com/threads/post-processing-depth-and-normal-texture-worldspace.162823/#post-1545291
    private void renderFullScreenQuad(Material material, int pass)
    {
        // GL.LoadOrtho maps 0 to 1 onto the whole target, so this quad with texture coordinates 0
        // to 1 covers the full image.
        material.SetPass(pass);
        GL.PushMatrix();
        GL.LoadOrtho();
        GL.Begin(GL.QUADS);
        GL.TexCoord(new Vector3(0, 0, 0));
        GL.Vertex3(0, 0, 0);
        GL.TexCoord(new Vector3(1, 0, 0));
        GL.Vertex3(1, 0, 0);
        GL.TexCoord(new Vector3(1, 1, 0));
        GL.Vertex3(1, 1, 0);
        GL.TexCoord(new Vector3(0, 1, 0));
        GL.Vertex3(0, 1, 0);
        GL.End();
        GL.PopMatrix();
    }

    protected override void OnDisable()
    {
        // Reverting here as well restores the materials' own shaders however the component gets
        // disabled.
        base.OnDisable();
        foreach (ShaderReplacement replacement in replacedShaders)
        {
            replacement.revert();
        }
    }
}
