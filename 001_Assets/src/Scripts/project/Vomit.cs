/*
 * Vomit is a trash object that runs a short animation when it starts. It snaps onto the top of the
 * block under it and waits 0.9 seconds at zero scale. It then grows and fades in while spinning,
 * and finally is added to the block's trash if that block is a Path, or killed otherwise.
 */
using System.Collections;
using UnityEngine;

public class Vomit : Trash
{
    public const float offsetY = 0.0050000004f;
    public const float radius = 0.15f;

    protected override void onStart()
    {
        this.StartCoroutine(Flow());
    }

    private IEnumerator Flow()
    {
        // With no block under it, the object is killed at once.
        Block block = gameController.park.blockData.getBlock(transform.position);
        if (block == null)
        {
            Kill();
            yield break;
        }

        Vector3 position = transform.position;
        // The object is lifted offsetY above the block's top surface at its position.
        position.y = block.getTopSideY(transform.position) + offsetY;
        transform.position = position;
        Vector3 targetScale = transform.localScale;
        Vector3 scale = Vector3.zero;
        float rotSpeed = Random.Range(-10f, 10f);
        transform.localScale = scale;

        float startTime = Time.time;
        while (Time.time < startTime + 0.9f)
        {
            yield return null;
        }
        
        Renderer renderer = this.GetComponent<Renderer>();
        // Setting renderer.material during the fade makes an instance of the material; the shared
        // one saved here is restored once the fade is done.
        Material mat = renderer.sharedMaterial;
        Color color = Color.white;
        color.a = 0;

        // Each frame the scale and alpha move a share of the remaining gap toward their targets.
        // The loop ends once the x scale is within 0.01 of its target, and the scale is then set
        // exactly.
        while (scale.x < targetScale.x - 0.01f)
        {
            scale = Vector3.Lerp(scale, targetScale, 5f * Time.deltaTime);
            color.a = Mathf.Lerp(color.a, 1, 4f * Time.deltaTime);
            renderer.material.color = color;
            transform.localScale = scale;
            transform.Rotate(0, 0, rotSpeed * Time.deltaTime);
            yield return null;
        }
        transform.localScale = targetScale;
        renderer.sharedMaterial = mat;
        // The object is only marked static after its animation has finished.
        this.gameObject.isStatic = true;
        if (block is Path)
        {
            (block as Path).addTrash(this);
        }
        else
        {
            Kill();
        }
    }
}
