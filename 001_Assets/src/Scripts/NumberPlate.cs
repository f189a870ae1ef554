/*
 * Shows a number on the child MeshRenderers, one per digit, by writing each renderer's _MainTex_ST
 * through a reused MaterialPropertyBlock so that it picks a cell of a texture with three columns.
 * setDigit takes the row as digit / 3 and the column as digit % 3; e.g. 7 gives row 2, column 1
 * and the offset (1/3, 2/3).
 */
using UnityEngine;

public class NumberPlate : MonoBehaviour
{
    private MeshRenderer[] digits;
    private MaterialPropertyBlock materialPropertyBlock;
    private int mainTexOffsetPropertyID;

    private void Awake()
    {
        materialPropertyBlock = new MaterialPropertyBlock();
        mainTexOffsetPropertyID = Shader.PropertyToID("_MainTex_ST");
        // Digits are in hierarchy order; the last renderer shows the ones digit.
        digits = GetComponentsInChildren<MeshRenderer>();
    }

    public void setNumber(int number)
    {
        int maxNumber = Mathf.RoundToInt(Mathf.Pow(10, digits.Length)) - 1;
        number %= maxNumber;

        for (int i = 0; i < digits.Length - 1; i++)
        {
            // With two digits and 42, index 0 gets 42 / 10 = 4 and the last index gets 42 % 10 =
            // 2.
            int digit = number / Mathf.RoundToInt(Mathf.Pow(10, i + 1));
            setDigit(i, digit);
        }

        setDigit(digits.Length - 1, number % 10);
    }

    private void setDigit(int index, int digit)
    {
        // Reads the renderer's current block first so its other properties are kept.
        digits[index].GetPropertyBlock(materialPropertyBlock);

        int textureNumber = digit / 3;
        int columnNumber = digit - textureNumber * 3;

        materialPropertyBlock.SetVector(mainTexOffsetPropertyID, new Vector4(1, 1, columnNumber / (float)3, (float)(1 - textureNumber / (float)6)));
        digits[index].SetPropertyBlock(materialPropertyBlock);
    }
}
