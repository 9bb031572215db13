/*
 * Sets up one Android notification channel on the GameNotificationsManager found on the same
 * GameObject, and offers Notify to schedule notifications through it. The instance registers
 * itself in Awake and survives scene loads, so Instance is null until this component has awoken.
 */
using Unity.Notifications.Android;
using NotificationSamples;
using System;
using UnityEngine;

public class NotificationsManager : MonoBehaviour
{
    private static NotificationsManager _instance;

    private GameNotificationsManager manager;

    public static NotificationsManager Instance
    {
        get { return _instance; }
    }

    public GameNotificationsManager Manager
    {
        get { return manager; }
    }
    
    private void Awake()
    {
        // If another copy runs Awake later, it replaces this reference.
        _instance = this;
        
        
        long[] myVibrationPattern = new long[] { 500 };
        // Caching the notification manager instance.
        manager = GetComponent<GameNotificationsManager>();
        // A notification channel.
        var c = new GameNotificationChannel(
            id: "0",
            name: "Default Game Channel",
            description: "Generic notifications",
            importance: GameNotificationChannel.NotificationStyle.Popup,
            useLights: true,
            useVibration: false,
            showBadge: true,
            allowBubbles: false,
            privacyMode: GameNotificationChannel.PrivacyMode.Public,
            vibrationPattern: myVibrationPattern);
        // Must run before Notify can work, because CreateNotification and ScheduleNotification go
        // through this manager.
        manager.Initialize(c);
        
        DontDestroyOnLoad(gameObject);
    }

    
    /// <summary>
    /// The delivery time and badge number are set only when given; otherwise the notification keeps
    /// its own defaults.
    /// </summary>
    public void Notify(string title, string body, DateTime? deliveryTime = null, int? badgeNumber = null)
    {
        var notification = manager.CreateNotification();
        notification.Title = title;
        notification.Body = body;
        if (deliveryTime.HasValue)
        {
            notification.DeliveryTime = deliveryTime;
        }
        if (badgeNumber.HasValue)
        {
            notification.BadgeNumber = badgeNumber;
        }
        manager.ScheduleNotification(notification);
    }
}
