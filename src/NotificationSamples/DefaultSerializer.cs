/*
 * Saves pending notifications to a binary file and rebuilds them as platform notifications.
 * Serialize writes a version byte, a count, then for each notification an optional id, four
 * strings, an optional badge number and the delivery time in ticks. Deserialize must read the same
 * fields in the same order, so a change to one method needs the matching change in the other.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace NotificationSamples
{
    public class DefaultSerializer : IPendingNotificationsSerializer
    {
        /// <summary>
        /// Written as the first byte of each file; reading skips it without checking its value.
        /// </summary>
        private const byte Version = 0;

        private readonly string filename;

        public DefaultSerializer(string filename)
        {
            this.filename = filename;
        }


        /// <summary>
        /// FileMode.Create replaces any existing file, so each call saves the full list. Null
        /// strings are stored as empty and come back empty; each notification needs a DeliveryTime,
        /// whose Value is read without a check.
        /// </summary>
        public void Serialize(IList<PendingNotification> notifications)
        {
            using (var stream = new FileStream(this.filename, FileMode.Create))
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(Version);
                    writer.Write(notifications.Count);

                    foreach (var pendingNotification in notifications)
                    {
                        var notification = pendingNotification.Notification;

                        // A flag precedes each optional int so the reader knows whether the value
                        // follows.
                        writer.Write(notification.Id.HasValue);
                        if (notification.Id.HasValue)
                            writer.Write(notification.Id.Value);
                        writer.Write(notification.Title ?? "");
                        writer.Write(notification.Body ?? "");
                        writer.Write(notification.Subtitle ?? "");
                        writer.Write(notification.Group ?? "");
                        writer.Write(notification.BadgeNumber.HasValue);
                        if (notification.BadgeNumber.HasValue)
                            writer.Write(notification.BadgeNumber.Value);
                        writer.Write(notification.DeliveryTime.Value.Ticks);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no file exists, unlike the empty list returned for a file saved with
        /// no notifications.
        /// </summary>
        public IList<IGameNotification> Deserialize(IGameNotificationsPlatform platform)
        {
            if (!File.Exists(this.filename))
                return null;

            using (var stream = new FileStream(this.filename, FileMode.Open))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadByte(); // Version byte, currently unused
                    var notificationsCount = reader.ReadInt32();
                    var notifications = new List<IGameNotification>(notificationsCount);

                    for (int i = 0; i < notificationsCount; i++)
                    {
                        var notification = platform.CreateNotification();

                        if (reader.ReadBoolean())
                        {
                            notification.Id = reader.ReadInt32();
                        }
                        notification.Title = reader.ReadString();
                        notification.Body = reader.ReadString();
                        notification.Subtitle = reader.ReadString();
                        notification.Group = reader.ReadString();
                        if (reader.ReadBoolean())
                        {
                            notification.BadgeNumber = reader.ReadInt32();
                        }
                        // Ticks are stored without a Kind, and every restored time is marked
                        // Local.
                        notification.DeliveryTime = new System.DateTime(reader.ReadInt64(), DateTimeKind.Local);

                        notifications.Add(notification);
                    }

                    return notifications;
                }
            }
        }
    }
}
