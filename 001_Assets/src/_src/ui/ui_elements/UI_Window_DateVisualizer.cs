/*
 * Shows the localized year and month name in a Text, once in Start and again on each month change.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class DateVisualizer : MonoBehaviour
	{
		private Text dateText;

		private void Awake()
		{
			this.dateText = base.GetComponent<Text>();
			EventManager.Instance.OnMonthChanged += new EventManager.OnMonthChangedHandler(this.onMonthChanged);
		}

		private void Start()
		{
			this.onMonthChanged(Calendar.getMonth());
		}

		private void onMonthChanged(int newMonth)
		{
			// Year and month are read from Calendar at the moment the event fires.
			this.dateText.text = I18N.GetString("Year {0}, {1}", new object[]
			{
				Calendar.getYear(),
				Calendar.getMonthName(Calendar.getMonth())
			});
		}
	}
}
