/*
 * Settings object for shops, saved by Shop under its settings key.
 */
using UnityEngine;

public class ShopSettings : SerializedRawObject
{
}
