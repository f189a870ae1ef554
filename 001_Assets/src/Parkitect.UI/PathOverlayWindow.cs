/*
 * PathStyleEntry shows a path style's main texture in its child RawImage and can tint it with
 * custom colors. setPathType must run first, because applyCustomColors reads the mask texture from
 * the stored style.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class PathStyleEntry : MonoBehaviour
    {
        private PathStyle pathStyle;

        public void setPathType(PathStyle pathStyle)
        {
            this.pathStyle = pathStyle;

            GetComponentInChildren<RawImage>().texture = pathStyle.material.mainTexture;
        }

        public void applyCustomColors(Color[] customColors, Material customColoredMaterial)
        {
            // Each call clones the given material so entries never share colors. Array index i
            // sets _CustomColor(i+1), so three colors fill _CustomColor1 to _CustomColor3.
            Material material = Instantiate(customColoredMaterial);
            material.SetTexture("_MaskTex", pathStyle.material.GetTexture("_MaskTex"));
            for(int i = 0; i < customColors.Length; i++)
                material.SetColor("_CustomColor" + (i + 1), customColors[i]);
            
            RawImage image = GetComponentInChildren<RawImage>();
            image.material = material;
        }
    }
}
