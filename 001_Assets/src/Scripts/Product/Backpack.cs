/*
 * Wearable product whose object must also carry a CustomColors component.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CustomColors))]
public class Backpack : WearableProduct
{
}
