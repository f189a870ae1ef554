/*
 * Queues notifications and stacks them downward from the top of its rect, placing at most one per
 * frame. A queued notification is placed only while it fits in the remaining height.
 * spawnNotification builds a hidden notification and enables this component. Update places the
 * queue head under the last visible notification and disables the component once the queue is
 * empty. Notifications destroy themselves, so destroyed entries are pruned from the visible list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class SystemNotificationManager : MonoBehaviour
	{
		private const float notificationPadding = 4f;

		private RectTransform rectTransform;

		private Queue<SystemNotification> notificationQueue = new Queue<SystemNotification>();

		private List<SystemNotification> visibleNotifications = new List<SystemNotification>();

		public static SystemNotificationManager Instance
		{
			get;
			private set;
		}

		public SystemNotificationManager()
		{
		}

		private void Awake()
		{
			// A second instance only logs an error; it still replaces the stored Instance.
			if (SystemNotificationManager.Instance != null)
			{
				Debug.LogError("There already is an existing SystemNotificationManager instance!");
			}
			SystemNotificationManager.Instance = this;
			this.rectTransform = base.GetComponent<RectTransform>();
		}

		private void Update()
		{
			// Disabling stops Update until spawnNotification enables the component again.
			if (this.notificationQueue.Count <= 0)
			{
				base.enabled = false;
				return;
			}
			for (int i = this.visibleNotifications.Count - 1; i >= 0; i--)
			{
				// Destroyed Unity objects compare equal to null, so this drops notifications that
				// have finished fading out.
				if (this.visibleNotifications[i] == null)
				{
					this.visibleNotifications.RemoveAt(i);
				}
			}
			float lastBottom = 0f;
			if (this.visibleNotifications.Count > 0)
			{
				SystemNotification lastNotification = this.visibleNotifications[this.visibleNotifications.Count - 1];
				// Downward positions are negative, so the absolute y plus the height is the last
				// item's bottom. For example, y -20 and height 30 give 50, so the next item goes
				// at 54.
				lastBottom = Mathf.Abs(lastNotification.rectTransform.anchoredPosition.y) + lastNotification.rectTransform.rect.height;
			}
			float nextY = lastBottom + 4f;
			SystemNotification systemNotification = this.notificationQueue.Peek();
			float height = systemNotification.rectTransform.rect.height;
			// A notification that does not fit stays queued. It is retried each frame as earlier
			// ones are destroyed.
			if (nextY + height < this.rectTransform.rect.height)
			{
				this.notificationQueue.Dequeue();
				systemNotification.transform.SetParent(this.rectTransform, false);
				systemNotification.rectTransform.anchoredPosition = new Vector2(-4f, -nextY);
				systemNotification.gameObject.SetActive(true);
				this.visibleNotifications.Add(systemNotification);
			}
		}

		public void spawnNotification(string header, string content)
		{
			SystemNotification systemNotification = UnityEngine.Object.Instantiate<SystemNotification>(ScriptableSingleton<UIAssetManager>.Instance.systemNotificationGO);
			systemNotification.setValues(header, content);
			// The layout is rebuilt now, so the height Update reads reflects the texts just set.
			LayoutRebuilder.ForceRebuildLayoutImmediate(systemNotification.rectTransform);
			systemNotification.gameObject.SetActive(false);
			this.notificationQueue.Enqueue(systemNotification);
			base.enabled = true;
		}
	}
}
