/*
 * Builder entry for flat rides that adds the ride's footprint to the base entry, shown as zSize
 * then xSize; for example, zSize 3 and xSize 4 give "3x4".
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class FlatRideBuilderEntry : UIItemEntry
	{
		public Text sizeText;

		public override void setObject(SerializedMonoBehaviour itemPrefab)
		{
		    // A failure in the base setup is logged and swallowed, so the size label is still
		    // filled.
		    try
		    {
		        base.setObject(itemPrefab);
		    }
		    catch (System.Exception e)
		    {
		        Debug.Log($"Could not set {item.name} as item in FlatRideBuilderEntry");
		        Debug.LogError(e);
		    }

			FlatRide flatRide = itemPrefab.GetComponent<FlatRide>();
			if (flatRide != null)
			{
				sizeText.text = flatRide.zSize + "x" + flatRide.xSize;
			}
		}
	}
}
