using UnityEngine;

/// <summary>
/// Ticket item that guests can buy upon touring a park for the first time.
/// </summary>
[System.Serializable]
public class ParkTicket : Item {

	/// <summary>
	/// Left out of .NET serialization of this Serializable class, so it is not stored by that
	/// mechanism.
	/// </summary>
	[System.NonSerialized]
	public float pricePaid;

	public override string getName() {
		return "Park Ticket";
	}

	public override string getDescription() {
		return I18N.GetString("{0}, bought for {1}", getName(), TextUtility.formatMoney(pricePaid));
	}
}
