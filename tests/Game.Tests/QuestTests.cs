/*
 * Exercises QuestManager on quest lists written into the save. It covers progress from dispatched
 * events and money gains, claims at x1 or x2, renewal on expiry, persistence across a restart, and
 * the quest dialog. SetQuests fixes the level, quest ids and expiry before re-initialising, so
 * each test starts from a known list, and Complete then pushes one quest exactly to its target.
 * The tests show that the special quest at index 3 opens only after the three dailies are claimed.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using Q = QuestManager.QuestEventType;

namespace Game.Tests
{
    /// <summary>Job 14: daily and special quests, claims, expiry, save, and the quest dialog.</summary>
    public class QuestTests : TestBase
    {
        static QuestManager Quests => QuestManager.Instance;

        public QuestTests()
        {
            LoadGameData();
        }

        // Puts the given QuestConfig ids into the save ([3] special) and re-inits as a start would.
        static void SetQuests(int fakeLevel, long expiredTime, params string[] ids)
        {
            var storage = StorageManager.Instance.storage;
            storage.LevelInfo.FakeLevelID = fakeLevel;
            // Each quest is a JSON copy of its config entry, so progress written during a test
            // never changes the shared config.
            storage.QuestInfo = new QuestInfo
            {
                QuestStorage = ids.Select(id => JsonConvert.DeserializeObject<QuestConfig>(
                    JsonConvert.SerializeObject(ConfigManager.Instance.questInfoConfig[id]))).ToArray(),
                ExpiredTime = expiredTime
            };
            GameLevelManager.Instance.Init();
            QuestManager.Instance.Init();
        }

        static long InHours(double h) => GeneralUtils.GetTimeStamp(DateTime.UtcNow.AddHours(h));

        static void Complete(int index)
        {
            var q = Quests.QuestStorage[index];
            // Dispatches exactly what is missing, for example 10 − 4 = 6 kills, so the quest lands
            // on its target.
            Quests.DispatchQuestEvent((Q)q.QuestEventType, q.Count - q.ReachedCount);
        }

        [Fact]
        public void DispatchedEvents_AddProgress_OnlyWhenUnlocked_AndSpecialWaitsForDailies()
        {
            // 1: KillEnemy x10, 6: GetMoney x1000, 3: ShootBalloon x3, 8 (special): KillBoss x1
            SetQuests(1, InHours(5), "1", "6", "3", "8");
            Quests.DispatchQuestEvent(Q.KillEnemy, 3);
            // At level 1 quests are locked, and the 3 kills are dropped.
            Assert.Equal(0, Quests.QuestStorage[0].ReachedCount);

            SetQuests(GameConst.Instance.UnlockQuestFeature, InHours(5), "1", "6", "3", "8");
            Quests.DispatchQuestEvent(Q.KillEnemy, 3);
            InventoryManager.Instance.ChangeMoney(600);
            InventoryManager.Instance.ChangeMoney(-100);
            Quests.DispatchQuestEvent(Q.KillBoss);
            // The 3 kills count; money gains add 600 and the spend of 100 takes nothing off; the
            // boss kill counts for nothing while the dailies are open.
            Assert.Equal(new[] { 3, 600, 0, 0 }, Quests.QuestStorage.Select(q => q.ReachedCount));
            Assert.False(Quests.QuestComplete);

            InventoryManager.Instance.ChangeMoney(5000);
            // Progress is capped at the target, so 600 + 5000 still reads 1000.
            Assert.Equal(1000, Quests.QuestStorage[1].ReachedCount);
            Assert.True(Quests.QuestComplete);
            Assert.True(Quests.existRewardCanGet());
            // One finished daily is enough for QuestComplete and a claimable reward, but not for
            // all complete.
            Assert.False(Quests.isCompleteAll());
        }

        [Fact]
        public void GetReward_GrantsOnceX1OrX2_RefusesIncompleteAndRepeat()
        {
            // 3: diamonds 10, 1: money 200, 5: monopoly rolls 2, 8 (special): diamonds 50
            SetQuests(10, InHours(5), "3", "1", "5", "8");
            var inv = InventoryManager.Instance;
            var q = Quests.QuestStorage;

            // An unfinished quest is refused.
            Assert.False(Quests.GetReward(q[0]));
            Complete(0);
            Assert.True(Quests.GetReward(q[0]));
            Assert.Equal(10, inv.Diamond);
            // A second claim is refused even at x2, and the diamonds stay at 10.
            Assert.False(Quests.GetReward(q[0], true));
            Assert.Equal(10, inv.Diamond);

            Complete(1);
            var money = inv.Money;
            Assert.True(Quests.GetReward(q[1], true));
            // x2 doubles the 200 money to 400.
            Assert.Equal(money + 400, inv.Money);

            var rolls = MonopolyManager.Instance.MonopolyTimes;
            Complete(2);
            // isStarted stays false until the third daily is claimed, and only then is the special
            // open.
            Assert.False(Quests.isStarted());
            Assert.True(Quests.GetReward(q[2]));
            Assert.Equal(rolls + 2, MonopolyManager.Instance.MonopolyTimes);
            Assert.True(Quests.isStarted());

            Quests.DispatchQuestEvent(Q.KillBoss);
            Assert.True(Quests.isCompleteAll());
            Assert.True(Quests.GetReward(q[3], true));
            // x2 on the special's 50 diamonds gives 100, which with the first 10 makes 110.
            Assert.Equal(110, inv.Diamond);
            Assert.False(Quests.existRewardCanGet());
            // Claims are written to the save as they are made, so the stored user data holds a
            // quest marked Got.
            Assert.Contains("\"Got\":true", PlayerPrefs.GetString("UserData"));
        }

        [Fact]
        public void ExpiredQuests_AreRenewed_WithFreshProgressAndNextExpiry()
        {
            SetQuests(10, InHours(-1), "3", "1", "5", "8");
            Complete(0);
            Quests.GetReward(Quests.QuestStorage[0]);
            var old = Quests.QuestStorage;
            Quests.NewQuests = false;

            // The expiry an hour in the past makes the check renew the list.
            Assert.True(Quests.CheckQuestExpired());
            var q = Quests.QuestStorage;
            Assert.NotSame(old, q);
            // A quest from the old list can no longer be claimed.
            Assert.False(Quests.GetReward(old[0]));
            Assert.All(q, x => Assert.False(x.Got || x.ReachedCount > 0));
            // The new list has three dailies (QuestType 0) with different texts and one special
            // (QuestType 1).
            Assert.All(q.Take(3), x => Assert.Equal(0, x.QuestType));
            Assert.Equal(3, q.Take(3).Select(x => x.ShowText).Distinct().Count());
            Assert.Equal(1, q[3].QuestType);
            Assert.InRange(Quests.ExpiredTime, InHours(0), InHours(24));
            Assert.True(Quests.NewQuests);
            // Straight after a renewal the list is current, so a second check renews nothing and
            // keeps the same array.
            Assert.False(Quests.CheckQuestExpired());
            Assert.Same(q, Quests.QuestStorage);
        }

        [Fact]
        public void Progress_SurvivesSaveAndRestart()
        {
            SetQuests(10, InHours(5), "3", "1", "5", "8");
            Complete(0);
            Assert.True(Quests.GetReward(Quests.QuestStorage[0]));
            Quests.DispatchQuestEvent(Q.KillEnemy, 4);
            Assert.True(StorageManager.Instance.SyncData(true));
            // The quest state is captured as JSON after the sync, so it can be compared field by
            // field after the restart.
            var before = JsonConvert.SerializeObject(Quests.SyncQuestInfos());
            var expiry = Quests.ExpiredTime;

            Engine.Reset();
            ResetSingletons();
            LoadGameData();

            Assert.Equal(before, JsonConvert.SerializeObject(Quests.SyncQuestInfos()));
            Assert.Equal(expiry, Quests.ExpiredTime);
            Assert.True(Quests.QuestStorage[0].Got);
            Assert.Equal(4, Quests.QuestStorage[1].ReachedCount);
        }

        [Fact]
        public void QuestDialog_ShowsQuests_ClaimsX1AndX2_ThenOpensSpecial()
        {
            SetQuests(10, InHours(5), "3", "1", "5", "8");
            Quests.NewQuests = true;
            Complete(0);
            Complete(1);
            Quests.DispatchQuestEvent(Q.ShootBoomBucket);

            Await(GARRIVAN.UnityWrapper.init("test", false, "", "", ""));
            Placeholders.Create<GloablCanvasController>();
            var items = Enumerable.Range(0, 3).Select(i => Placeholders.Create<QuestItemController>("Quest" + i)).ToArray();
            // A video component on the second item's button makes its x2 claim go through the
            // reward video.
            items[1].GetButton.gameObject.AddComponent<RewardVideoComponent>();
            var dialog = Placeholders.Create<QuestDialogController>();
            dialog.QuestBlocks = items.Select(i => i.gameObject).ToArray();
            dialog.QuestSp = Placeholders.Create<QuestItemController>("QuestSp");
            dialog.Init();
            Engine.Run(2);

            Assert.False(Quests.NewQuests);
            Assert.True(items[0].GetBlock.activeSelf);
            Assert.True(items[2].ProgressBlock.activeSelf);
            // The third quest has one of its two ShootBoomBucket hits.
            Assert.Equal("1/2", items[2].ProgressText.text);
            // The dialog counts claimed dailies, and none is claimed yet.
            Assert.Equal("0/3", dialog.ProgressText.text);
            // An expiry 5 h ahead reads as 04 or 05 hours, depending on the seconds elapsed.
            Assert.Matches(@"^0[45]:\d\d:\d\d$", dialog.TimeText.text);

            // x1: double toggle off, the click claims at once.
            items[0].DoubleToggle.isOn = false;
            var diamonds = InventoryManager.Instance.Diamond;
            items[0].GetButton.onClick.Invoke();
            Assert.Equal(diamonds + 10, InventoryManager.Instance.Diamond);
            Assert.True(items[0].Mask.activeSelf);
            Assert.Equal("1/3", dialog.ProgressText.text);

            // x2: the click plays the reward video, the verify claims double.
            items[1].DoubleToggle.isOn = true;
            // With the double toggle on, the reward text shows 200 × 2.
            Assert.Equal("+400", items[1].RewardText.text);
            var money = InventoryManager.Instance.Money;
            items[1].GetButton.onClick.Invoke();
            // This claim waits on the video's verify, so the test polls until Got is set.
            Assert.True(Engine.RunUntil(() => Quests.QuestStorage[1].Got, 300));
            Assert.Equal(money + 400, InventoryManager.Instance.Money);
            Assert.Equal("2/3", dialog.ProgressText.text);

            // Still incomplete: the click is refused.
            items[2].DoubleToggle.isOn = false;
            items[2].GetButton.onClick.Invoke();
            // At 1/2 progress the click claims nothing.
            Assert.False(Quests.QuestStorage[2].Got);
            Quests.DispatchQuestEvent(Q.ShootBoomBucket);
            dialog.Init();
            items[2].GetButton.onClick.Invoke();

            // Claiming the third daily replaces the pre-start block with the special's block,
            // whose progress starts at 0/1.
            Assert.True(dialog.AfterStartBlock.activeSelf);
            Assert.False(dialog.PreStartBlock.activeSelf);
            Assert.True(dialog.StartButton.gameObject.activeSelf);
            Assert.Equal("0/1", dialog.QuestSp.ProgressText.text);
        }
    }
}
