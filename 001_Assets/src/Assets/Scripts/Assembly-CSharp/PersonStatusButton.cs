using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A button offered next to a person's status, e.g. to pan the camera to where they are heading.
/// </summary>
public class PersonStatusButton
{
    public Button gameObject;
    public UnityAction action;

    public PersonStatusButton(Button gameObject, UnityAction action)
    {
        this.gameObject = gameObject;
        this.action = action;
    }
}
