/*
 * Tests for the in-level item shop and weapon shop. The UI facts boot a level scene and open a
 * shop through GameController. They then press the item buttons and check the player's money,
 * current weapon, tip text and each item's state objects. Two facts call ShopManager directly,
 * with only the game data loaded, to check what each level stocks and where the weapon lands among
 * the three boxes.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using S = ShopManager.ShopItemType;

namespace Game.Tests
{
    /// <summary>Job 16: the in-level item shop and weapon shop.</summary>
    public class ShopTests : LevelSceneTests
    {
        /// <summary>
        /// Runs two engine frames after entering, so the item controllers created under
        /// ShopItemPoint in those frames are the ones returned.
        /// </summary>
        static ShopItemUIController[] Enter(GameUIController ui, bool weaponShop)
        {
            var game = (GameController)ui.gameController;
            if (weaponShop) game.EnterWeaponShop(); else game.EnterItemShop();
            Engine.Run(2);
            return ui.ShopUIController.ShopItemPoint.GetComponentsInChildren<ShopItemUIController>();
        }

        [Fact]
        public void ItemShop_MysteryBoxGivesOne_OthersForVideo_ThenLeave()
        {
            Boot();
            var ui = Scene();
            var items = Enter(ui, false);
            Assert.True(ui.ShopUI.activeSelf);
            Assert.False(ui.pauseButton.gameObject.activeSelf);
            // Level 1: weapon "2" (not owned) and coins 100 and 150, in random order; the best one is the icon.
            Assert.Equal(3, items.Length);
            Assert.Equal("Revolver", ui.ShopUIController.BestRewardIcon.sprite.name);
            Assert.Equal(new[] { "100", "150" }, items.Where(i => i.CountNumberContainer.activeSelf).Select(i => i.CountNumberText.text).OrderBy(t => t));
            Assert.All(items, i => Assert.True(i.CenterRandomButton.gameObject.activeSelf));

            // The mystery box is the one item with its count hidden, and it is clicked twice.
            // Afterwards weapon "2" is equipped, money is still 0, and the other items are offered
            // only for a video.
            var box = items.Single(i => !i.CountNumberContainer.activeSelf);
            box.CenterRandomButton.onClick.Invoke();
            box.CenterRandomButton.onClick.Invoke();
            Assert.Equal("2", Inv.CurrentWeapon);
            Assert.Equal(0, Inv.Money);
            Assert.Equal("恭喜获得武器Revolver!", ui.TipsText.text);
            Assert.True(box.Got.activeSelf);
            var rest = items.Where(i => i != box).ToArray();
            Assert.All(rest, i => Assert.True(i.ButtonVideo.gameObject.activeSelf && i.RandomReward.activeSelf));

            // Reads the reward before watching. Since money was 0 (line above the box checks),
            // after the video the balance must equal this amount exactly.
            var coins = long.Parse(rest[0].CountNumberText.text);
            Watch(rest[0].ButtonVideo);
            Assert.Equal(coins, Inv.Money);
            Assert.True(rest[0].Got.activeSelf);
            // One watched video sets AlreadyVideo, yet the second remaining item keeps its video
            // button visible.
            Assert.True(ui.AlreadyVideo);
            Assert.True(rest[1].ButtonVideo.gameObject.activeSelf);

            ui.ShopUIController.CloseButton.onClick.Invoke();
            Assert.False(ui.ShopUI.activeSelf);
        }

        [Fact]
        public void WeaponShop_OneForCoins_RefusedWhenShort_OthersFreeForVideo()
        {
            Boot();
            var ui = Scene();
            var items = Enter(ui, true);
            Assert.Equal(3, items.Length);
            var paid = items.Single(i => i.ButtonCostMoney.gameObject.activeSelf);
            var free = items.Where(i => i != paid).ToArray();
            Assert.All(free, i => Assert.True(i.ButtonVideoFree.gameObject.activeSelf));

            // At the starting balance the purchase is refused, the current weapon stays "1" and
            // the buy button remains.
            paid.ButtonCostMoney.onClick.Invoke();
            Assert.Equal("金钱不足!", ui.TipsText.text);
            Assert.Equal("1", Inv.CurrentWeapon);
            Assert.True(paid.ButtonCostMoney.gameObject.activeSelf);

            // Because the check below expects 5000 minus the price, the balance before this top-up
            // must be 0. For a price of 800, for example, money ends at 4200.
            Inv.ChangeMoney(5000);
            paid.ButtonCostMoney.onClick.Invoke();
            var bought = Inv.CurrentWeapon;
            Assert.NotEqual("1", bought);
            Assert.Equal(ConfigManager.Instance.weaponConfig[bought].Price.ToString(), paid.CostMoneyText.text);
            Assert.Equal(5000 - ConfigManager.Instance.weaponConfig[bought].Price, Inv.Money);
            Assert.True(paid.Got.activeSelf);

            var money = Inv.Money;
            // A weapon taken for a video leaves the balance untouched, while its price text still
            // shows the configured price.
            Watch(free[0].ButtonVideoFree);
            Assert.True(free[0].Got.activeSelf);
            Assert.Equal(ConfigManager.Instance.weaponConfig[Inv.CurrentWeapon].Price.ToString(), free[0].CostMoneyText.text);
            Assert.Equal(money, Inv.Money);
        }

        [Fact]
        public void ShopStock_FollowsLevelConfig()
        {
            // Loads only the data and managers, with no scene, so ShopManager can be queried
            // directly.
            LoadGameData();
            var shop = ShopManager.Instance;
            // Level 2 offers avatar "3"; a level without config offers three empty coin slots.
            Assert.Contains(shop.RequestShopItems(2), i => i.type == S.Avatar && i.id == "3");
            Assert.All(shop.RequestShopItems(99), i => Assert.True(i.type == S.Money && i.count == 0));
            // Level 1's weapon "2" once owned gives way to an unowned one, unless every weapon is owned.
            Inv.AddWeapon("2");
            var offered = shop.RequestShopItems(1).Single(i => i.type == S.Weapon).id;
            Assert.DoesNotContain(offered, Inv.Weapons);
            // Once every configured weapon is owned, no unowned one is left, so level 1 falls back
            // to its own weapon "2".
            foreach (var id in ConfigManager.Instance.weaponConfig.Keys) Inv.AddWeapon(id);
            Assert.Equal("2", shop.RequestShopItems(1).Single(i => i.type == S.Weapon).id);
            // Level 3 has neither: a random weapon, here none left unowned, so its coins (Money[2]).
            Assert.Equal(new long[] { 150, 200, 300 }, shop.RequestShopItems(3).Select(i => i.count).OrderBy(c => c));
            // The weapon shop lists the level's weapons.
            Assert.Equal(new[] { "4", "3", "13" }, shop.RequestWeaponShopItems(4).Select(i => i.id));
        }

        [Fact]
        public void MysteryBoxes_HideTheWeaponInAnyOfTheThree()
        {
            LoadGameData();
            // Makes 100 independent requests for level 1 and records the slot of the weapon item.
            // Passing requires all three slots to appear, which checks that the order is shuffled
            // rather than fixed.
            var boxes = Enumerable.Range(0, 100).Select(_ => System.Array.FindIndex(ShopManager.Instance.RequestShopItems(1), i => i.type == S.Weapon));
            Assert.Equal(new[] { 0, 1, 2 }, boxes.Distinct().OrderBy(b => b));
        }
    }
}
