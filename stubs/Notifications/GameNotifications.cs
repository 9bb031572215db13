// Stand-in for the NotificationSamples code of the Mobile Notifications package (GameNotificationsManager and its
// types), Android platform only. The manager keeps the pending notifications and stores them through its
// IPendingNotificationsSerializer (DefaultSerializer in src/, a file under persistentDataPath) after each change,
// so a restarted game gets back the ones not yet delivered. The device side (channels, delivery) is not modelled:
// scheduling gives a notification its id and, without one, a delivery time of now.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace NotificationSamples
{
    public interface IGameNotification
    {
        int? Id { get; set; }
        string Title { get; set; }
        string Body { get; set; }
        string Subtitle { get; set; }
        string Group { get; set; }
        int? BadgeNumber { get; set; }
        DateTime? DeliveryTime { get; set; }
    }

    public interface IGameNotificationsPlatform
    {
        IGameNotification CreateNotification();
        void ScheduleNotification(IGameNotification notification);
    }

    public interface IPendingNotificationsSerializer
    {
        void Serialize(IList<PendingNotification> notifications);
        IList<IGameNotification> Deserialize(IGameNotificationsPlatform platform);
    }

    public class PendingNotification
    {
        public readonly IGameNotification Notification;
        public PendingNotification(IGameNotification notification)
        {
            Notification = notification ?? throw new ArgumentNullException(nameof(notification));
        }
    }

    public struct GameNotificationChannel
    {
        public enum NotificationStyle { Popup = 4 }
        public enum PrivacyMode { Public = 1 }

        public GameNotificationChannel(string id, string name, string description, NotificationStyle importance = NotificationStyle.Popup,
            bool useLights = false, bool useVibration = true, bool showBadge = true, bool allowBubbles = false,
            PrivacyMode privacyMode = PrivacyMode.Public, long[] vibrationPattern = null)
        {
        }
    }

    public class AndroidGameNotification : IGameNotification
    {
        public int? Id { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Subtitle { get; set; }
        public string Group { get; set; }
        public int? BadgeNumber { get; set; }
        public DateTime? DeliveryTime { get; set; }
    }

    public class AndroidNotificationsPlatform : IGameNotificationsPlatform
    {
        static int s_NextId = 1; // the device's ids, kept across restarts of the game within the process

        public IGameNotification CreateNotification() => new AndroidGameNotification();

        public void ScheduleNotification(IGameNotification notification)
        {
            notification.DeliveryTime ??= DateTime.Now; // no time: shown at once
            notification.Id ??= s_NextId++;
        }
    }

    public class GameNotificationsManager : MonoBehaviour
    {
        IGameNotificationsPlatform m_Platform;
        IPendingNotificationsSerializer m_Serializer;
        bool m_Initialized;
        public List<PendingNotification> PendingNotifications { get; private set; } = new List<PendingNotification>();

        /// <summary>Takes the channels (at least one) and takes back the stored pending notifications.</summary>
        public void Initialize(params GameNotificationChannel[] channels)
        {
            if (m_Initialized) throw new InvalidOperationException("NotificationsManager already initialized.");
            if (channels == null || channels.Length == 0) throw new ArgumentException("At least one channel is needed.", nameof(channels));
            m_Initialized = true;
            m_Platform = new AndroidNotificationsPlatform();
            m_Serializer = DefaultSerializerFor(Path.Combine(Application.persistentDataPath, "notifications.bin"));

            var stored = m_Serializer.Deserialize(m_Platform);
            if (stored == null) return;
            foreach (var n in stored)
                if (n.DeliveryTime > DateTime.Now) PendingNotifications.Add(new PendingNotification(n));
            Save();
        }

        public IGameNotification CreateNotification()
        {
            if (!m_Initialized) throw new InvalidOperationException("Must call Initialize() first.");
            return m_Platform.CreateNotification();
        }

        public PendingNotification ScheduleNotification(IGameNotification notification)
        {
            if (!m_Initialized) throw new InvalidOperationException("Must call Initialize() first.");
            m_Platform.ScheduleNotification(notification);
            var pending = new PendingNotification(notification);
            PendingNotifications.Add(pending);
            Save();
            return pending;
        }

        // Back in front: what was delivered meanwhile is no longer pending.
        void OnApplicationFocus(bool focus)
        {
            if (focus && m_Initialized) Save();
        }

        // The sample's DefaultSerializer is part of the game's copy of the sample (src/NotificationSamples).
        static IPendingNotificationsSerializer DefaultSerializerFor(string path)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = asm.GetType("NotificationSamples.DefaultSerializer");
                if (type != null) return (IPendingNotificationsSerializer)Activator.CreateInstance(type, path);
            }
            throw new InvalidOperationException("NotificationSamples.DefaultSerializer not found");
        }

        void Save()
        {
            PendingNotifications.RemoveAll(p => !(p.Notification.DeliveryTime > DateTime.Now));
            m_Serializer.Serialize(PendingNotifications);
        }
    }
}
