/*
 * StaffRoom is a utility building that keeps two counters, staff served and staff currently
 * inside, and raises the matching event after every change. It also spins a fan model. The fan
 * speeds up while the entrance tile has connections and slows down otherwise. The visibility
 * callbacks switch the component on and off, so Update and the fan only run while the room is on
 * screen.
 */
using Parkitect.UI;
using UnityEngine;


public class StaffRoom : UtilityBuilding
{
    public delegate void OnStaffServedCountChangedHandler();
    public delegate void OnStaffInsideCountChangedHandler();

    /// <summary>
    /// Both counters are saved except in blueprint and scenario contexts, so copies made from those
    /// start at zero.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int staffServedCount { get; private set; }
    
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int staffInsideCount { get; private set; }

    public Transform fan;
    private float fanSpeed;

    public event OnStaffServedCountChangedHandler OnStaffServedCountChanged;
    public event OnStaffInsideCountChangedHandler OnStaffInsideCountChanged;

    public void Update()
    {
        // The speed moves by a fixed step per frame and is then clamped to 0..500 degrees per
        // second. From rest it reaches 500 after 250 connected frames and stops again after 125
        // unconnected frames.
        if (this.entrance != null && this.entrance.getConnected().Length > 0)
        {
            this.fanSpeed += 2.0f;
        }
        else
        {
            this.fanSpeed -= 4.0f;
        }

        if (this.fanSpeed > 500f)
        {
            this.fanSpeed = 500f;
        }

        if (this.fanSpeed < 0f)
        {
            this.fanSpeed = 0f;
        }
        this.fan.Rotate(Vector3.up, this.fanSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Disabling the component stops Unity from calling Update, so an off-screen fan keeps its last
    /// rotation and speed.
    /// </summary>
    private void OnBecameVisible()
    {
        this.enabled = true;
    }

    private void OnBecameInvisible()
    {
        this.enabled = false;
    }

    public override void onOpenInfoWindow()
    {
        StaffRoomInfoWindow window = Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<StaffRoomInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.staffRoomInfoWindowGO, this);
        window.setObject(this);
    }
    
    public void increaseStaffServedCount()
    {
        this.staffServedCount++;
        if (this.OnStaffServedCountChanged != null)
        {
            this.OnStaffServedCountChanged();
        }
    }

    public void increaseStaffInsideCount()
    {
        this.staffInsideCount++;
        if (this.OnStaffInsideCountChanged != null)
        {
            this.OnStaffInsideCountChanged();
        }
    }
    
    public void decreaseStaffInsideCount()
    {
        this.staffInsideCount--;
        if (this.OnStaffInsideCountChanged != null)
        {
            this.OnStaffInsideCountChanged();
        }
    }
}
