using UnityEngine;

/// <summary>
/// What a person is currently doing, as shown in the status bar of their info window.
/// </summary>
public class PersonStatus
{
    public string text;
    public Color color;
    public PersonStatusButton[] buttons;

    public PersonStatus(string text)
    {
        this.text = text ?? string.Empty;
        color = UIAssetManager.Instance != null ? UIAssetManager.Instance.colorStatusGood : Color.white;
    }
}
