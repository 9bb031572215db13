// Stand-in for the NotificationSamples code of the Mobile Notifications package (GameNotificationsManager and its
// types), Android platform only. The manager keeps the pending notifications and stores them through its
// IPendingNotificationsSerializer (DefaultSerializer in src/, a file under persistentDataPath) after each change,
// so a restarted game gets back the ones not yet delivered.
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Notifications.Android;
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
        bool Scheduled { get; }
    }

    public interface IGameNotificationsPlatform
    {
        IGameNotification CreateNotification();
        void ScheduleNotification(IGameNotification notification);
        void CancelNotification(int notificationId);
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
        public enum NotificationStyle { None = 0, NoSound = 2, Default = 3, Popup = 4 }
        public enum PrivacyMode { Secret = -1, Private = 0, Public = 1 }

        public readonly string Id, Name, Description;
        public readonly NotificationStyle Style;
        public readonly bool ShowLights, Vibrates, ShowsBadge, AllowsBubbles;
        public readonly PrivacyMode Privacy;
        public readonly long[] VibrationPattern;

        public GameNotificationChannel(string id, string name, string description, NotificationStyle importance = NotificationStyle.Popup,
            bool useLights = false, bool useVibration = true, bool showBadge = true, bool allowBubbles = false,
            PrivacyMode privacyMode = PrivacyMode.Public, long[] vibrationPattern = null)
        {
            Id = id; Name = name; Description = description; Style = importance; ShowLights = useLights; Vibrates = useVibration;
            ShowsBadge = showBadge; AllowsBubbles = allowBubbles; Privacy = privacyMode; VibrationPattern = vibrationPattern;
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
        public string DeliveredChannel { get; set; }
        public bool Scheduled { get; internal set; }
    }

    public class AndroidNotificationsPlatform : IGameNotificationsPlatform
    {
        public string DefaultChannelId { get; set; }

        public IGameNotification CreateNotification() => new AndroidGameNotification { DeliveredChannel = DefaultChannelId };

        public void ScheduleNotification(IGameNotification notification)
        {
            var n = (AndroidGameNotification)notification;
            n.DeliveryTime ??= DateTime.Now; // no time: shown at once
            var android = new AndroidNotification { Title = n.Title, Text = n.Body, Group = n.Group, Number = n.BadgeNumber ?? -1, FireTime = n.DeliveryTime.Value };
            string channel = n.DeliveredChannel ?? DefaultChannelId;
            if (n.Id.HasValue) AndroidNotificationCenter.SendNotificationWithExplicitID(android, channel, n.Id.Value);
            else n.Id = AndroidNotificationCenter.SendNotification(android, channel);
            n.Scheduled = true;
        }

        public void CancelNotification(int notificationId) => AndroidNotificationCenter.CancelScheduledNotification(notificationId);
    }

    public class GameNotificationsManager : MonoBehaviour
    {
        public const string DefaultFilename = "notifications.bin";

        public IGameNotificationsPlatform Platform { get; private set; }
        public List<PendingNotification> PendingNotifications { get; private set; } = new List<PendingNotification>();
        public IPendingNotificationsSerializer Serializer { get; set; }
        public bool Initialized { get; private set; }

        /// <summary>Registers the channels (the first is the default) and takes back the stored pending notifications.</summary>
        public void Initialize(params GameNotificationChannel[] channels)
        {
            if (Initialized) throw new InvalidOperationException("NotificationsManager already initialized.");
            if (channels == null || channels.Length == 0) throw new ArgumentException("At least one channel is needed.", nameof(channels));
            Initialized = true;
            AndroidNotificationCenter.Initialize();
            foreach (var c in channels)
                AndroidNotificationCenter.RegisterNotificationChannel(new AndroidNotificationChannel
                {
                    Id = c.Id, Name = c.Name, Description = c.Description, Importance = (Importance)c.Style, EnableLights = c.ShowLights,
                    EnableVibration = c.Vibrates, CanShowBadge = c.ShowsBadge, LockScreenVisibility = (LockScreenVisibility)c.Privacy,
                    VibrationPattern = c.VibrationPattern,
                });
            Platform = new AndroidNotificationsPlatform { DefaultChannelId = channels[0].Id };
            Serializer ??= DefaultSerializerFor(Path.Combine(Application.persistentDataPath, DefaultFilename));

            var stored = Serializer.Deserialize(Platform);
            if (stored == null) return;
            foreach (var n in stored)
                if (n.DeliveryTime > DateTime.Now) PendingNotifications.Add(new PendingNotification(n));
            Save();
        }

        public IGameNotification CreateNotification()
        {
            if (!Initialized) throw new InvalidOperationException("Must call Initialize() first.");
            return Platform.CreateNotification();
        }

        public PendingNotification ScheduleNotification(IGameNotification notification)
        {
            if (!Initialized) throw new InvalidOperationException("Must call Initialize() first.");
            Platform.ScheduleNotification(notification);
            var pending = new PendingNotification(notification);
            PendingNotifications.Add(pending);
            Save();
            return pending;
        }

        public void CancelNotification(int notificationId)
        {
            Platform.CancelNotification(notificationId);
            PendingNotifications.RemoveAll(p => p.Notification.Id == notificationId);
            Save();
        }

        // Back in front: what was delivered meanwhile is no longer pending.
        void OnApplicationFocus(bool focus)
        {
            if (focus && Initialized) Save();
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
            Serializer.Serialize(PendingNotifications);
        }
    }
}
