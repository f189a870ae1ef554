/*
 * Holds the Text that displays a money amount and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
public class MoneyBalanceDetailsEntry : MonoBehaviour
{
	#pragma warning disable 649
	public Text moneyText;
	#pragma warning restore 649
}
}
