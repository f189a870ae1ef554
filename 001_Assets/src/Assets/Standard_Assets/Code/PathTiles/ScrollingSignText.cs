/*
 * Update advances a fractional offset over time, and updateVisibleText cuts a window of
 * visibleCharacters out of the text joined to itself with a gap.
 */
using UnityEngine;
using UnityEngine.UI;

// The text shown on a sign: a text too long for the sign runs through it from right to left.
[RequireComponent(typeof(Text))]
public class ScrollingSignText : MonoBehaviour
{
    public int visibleCharacters = 16;
    public float charactersPerSecond = 4f;

    private const string gap = "   ";

    private Text textComponent;
    private string text = "";
    private float offset;

    private void Awake()
    {
        textComponent = GetComponent<Text>();
    }

    public void setText(string text)
    {
        this.text = text ?? "";
        // New text always starts scrolling from its first character.
        offset = 0;
        updateVisibleText();
    }

    public void setTextColor(Color color)
    {
        textComponent.color = color;
    }

    private void Update()
    {
        if (text.Length <= visibleCharacters)
            return;

        offset += Time.deltaTime * charactersPerSecond;
        updateVisibleText();
    }

    private void updateVisibleText()
    {
        if (text.Length <= visibleCharacters)
        {
            textComponent.text = text;
            return;
        }

        string loop = text + gap;
        // Example: 20 characters plus the 3-character gap give a loop of 23. An offset of 25.3
        // then gives start 2. Doubling the loop lets a 16-character window starting at any
        // position up to 22 fit without wrapping.
        int start = (int)offset % loop.Length;
        textComponent.text = (loop + loop).Substring(start, visibleCharacters);
    }
}
