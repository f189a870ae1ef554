/*
 * Serializable inspector settings for one notification type: icon, sound event, background and
 * text colours, and peek display seconds.
 */
using System;
using UnityEngine;

[Serializable]
public class NotificationStyle
{
    public Notification.Type notificationType;

    public Sprite icon;

    public FabricEvent sound;

    public Color backgroundColor = Color.white;

    public Color textColor = new Color(50.0f/255, 50.0f/255, 50.0f/255);

    /// <summary>
    /// Visible duration in seconds.
    /// </summary>
    public float visibleDuration = 5.0f;
}
