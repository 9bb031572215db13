// Stand-in for Unity.Notifications.Android (the Mobile Notifications package): a notification center that keeps
// the scheduled notifications as the device would, across restarts of the game within the process.
using System;
using System.Collections.Generic;

namespace Unity.Notifications.Android
{
    public enum Importance { None = 0, Low = 2, Default = 3, High = 4 }
    public enum LockScreenVisibility { Secret = -1, Private = 0, Public = 1 }

    public struct AndroidNotificationChannel
    {
        public string Id, Name, Description;
        public Importance Importance;
        public bool EnableLights, EnableVibration, CanShowBadge;
        public LockScreenVisibility LockScreenVisibility;
        public long[] VibrationPattern;
    }

    public struct AndroidNotification
    {
        public string Title, Text, Group;
        public int Number;
        public DateTime FireTime;
    }

    public static class AndroidNotificationCenter
    {
        static readonly Dictionary<string, AndroidNotificationChannel> s_Channels = new Dictionary<string, AndroidNotificationChannel>();
        static readonly Dictionary<int, (AndroidNotification notification, string channel)> s_Scheduled = new Dictionary<int, (AndroidNotification, string)>();
        static int s_NextId = 1;

        public static bool Initialize() => true;
        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
            if (string.IsNullOrEmpty(channel.Id)) throw new ArgumentException("Channel id is empty");
            s_Channels[channel.Id] = channel;
        }

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            while (s_Scheduled.ContainsKey(s_NextId)) s_NextId++;
            SendNotificationWithExplicitID(notification, channelId, s_NextId);
            return s_NextId++;
        }
        public static void SendNotificationWithExplicitID(AndroidNotification notification, string channelId, int id)
        {
            if (!s_Channels.ContainsKey(channelId ?? "")) throw new InvalidOperationException("No notification channel " + channelId);
            s_Scheduled[id] = (notification, channelId);
        }
        public static void CancelScheduledNotification(int id) => s_Scheduled.Remove(id);
    }
}
