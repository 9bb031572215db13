/*
 * Checks which local notifications a pause schedules, and that the pending list comes back
 * unchanged after a restart. Boot builds the notifications object. SetFakeLevel puts the save's
 * level below or at the quest unlock and re-inits the level manager. Pause sends a pause and
 * reports only the entries it added, each as its title plus hours from now.
 */
using System;
using System.Linq;
using System.Threading;
using NotificationSamples;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 29: local reminders scheduled on pause, the pending ones kept across a restart.</summary>
    public class NotificationsTests : TestBase
    {
        /// <summary>
        /// Each entry a pause adds is matched as one of these titles followed by its rounded hours.
        /// </summary>
        const string Reminder = "大佬,这个世界需要你!", Claim = "你有现金尚未领取!", Rescue = "大神大神,快来救人啊!";

        public NotificationsTests()
        {
            AssetBundle.UnloadAllAssetBundles(true);
            // Awaited continuations are posted to Engine.Context rather than to the thread pool.
            SynchronizationContext.SetSynchronizationContext(Engine.Context);
            LoadGameData();
        }

        // The boot scene's notifications object: GameNotificationsManager with NotificationsManager beside it.
        static GameNotificationsManager Boot()
            => new GameObject("Notifications", typeof(GameNotificationsManager), typeof(NotificationsManager)).GetComponent<GameNotificationsManager>();

        static void SetFakeLevel(int level)
        {
            StorageManager.Instance.storage.LevelInfo.FakeLevelID = level;
            GameLevelManager.Instance.Init();
        }

        // Titles and hours from now of the notifications a pause adds.
        static string[] Pause(GameNotificationsManager manager)
        {
            int before = manager.PendingNotifications.Count;
            Application.SendPause(true);
            // Skip(before) keeps only what this pause added, and the hours are rounded from
            // DeliveryTime minus the local now.
            return manager.PendingNotifications.Skip(before)
                .Select(p => p.Notification.Title + " " + Math.Round((p.Notification.DeliveryTime.Value - DateTime.Now).TotalHours) + "h").ToArray();
        }

        [Fact]
        public void Pause_SchedulesTheReminder_AndTheQuestOnesWhenQuestsAreOpen()
        {
            var manager = Boot();
            Placeholders.Create<GameUIController>();

            SetFakeLevel(GameConst.Instance.UnlockQuestFeature - 1);
            // Below the quest unlock, only the 2 h reminder is scheduled.
            Assert.Equal(new[] { Reminder + " 2h" }, Pause(manager));

            SetFakeLevel(GameConst.Instance.UnlockQuestFeature);
            Assert.Equal(new[] { Reminder + " 2h", Rescue + " 4h" }, Pause(manager));

            var quest = QuestManager.Instance.QuestStorage[0];
            QuestManager.Instance.DispatchQuestEvent((QuestManager.QuestEventType)quest.QuestEventType, quest.Count);
            // Completing the first quest adds the 12 h claim reminder.
            Assert.Equal(new[] { Reminder + " 2h", Claim + " 12h", Rescue + " 4h" }, Pause(manager));
        }

        [Fact]
        public void PendingNotifications_SurviveARestart()
        {
            var manager = Boot();
            Placeholders.Create<GameUIController>();
            SetFakeLevel(GameConst.Instance.UnlockQuestFeature);
            Application.SendPause(true);
            NotificationsManager.Instance.Notify("title", "body", DateTime.Now.AddMinutes(30), 3);
            var before = manager.PendingNotifications.Select(p => p.Notification).ToArray();
            // Two entries come from the pause and one from Notify.
            Assert.Equal(3, before.Length);

            Engine.Reset();
            ResetSingletons();
            var after = Boot().PendingNotifications.Select(p => p.Notification).ToArray();

            // Id, title, body, badge and delivery time must all come back the same and in the same
            // order.
            Assert.Equal(before.Select(n => (n.Id, n.Title, n.Body, n.BadgeNumber, n.DeliveryTime)),
                after.Select(n => (n.Id, n.Title, n.Body, n.BadgeNumber, n.DeliveryTime)));
        }
    }
}
