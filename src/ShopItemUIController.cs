/*
 * One slot of the shop. Init fills the price and icon from the weapon or avatar config, or shows a
 * coin count for other types. It then tags both video buttons with a placement name and applies a
 * UI state. Each state shows one set of objects, and each action checks the current state before
 * granting the item through ShopManager. The center button reveals a random reward, the cost
 * button spends money, and the two video buttons grant after the reward video is verified.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopItemUIController : MonoBehaviour
{
	public Button CenterRandomButton;

	// 商店中间那一排
	public GameObject RandomReward;
	public GameObject RewardItem;

	// Layer3
	public Button ButtonVideo;
	public Button ButtonCostMoney;
	public Button ButtonVideoFree;
	public GameObject Got;

	// Reward
	public Image RewardItemBG;
	public Image RewardItemIcon;

	public Text CostMoneyText;
	public GameObject CountNumberContainer;
	public Text CountNumberText;
	public Sprite RewardItemBGOrange;
	public Sprite RewardItemBGGreen;

	private ShopManager.ShopItem _shopItem;
	private ShopItemUIState _shopItemUIState;
	private ShopUIController _shopUIController;
	public GameObject ButtonVideoIcon; // 号配置显示广告图标
	public GameObject ButtonFreeVideoIcon; // gameZone2_shop广告入口免费文案是否配置
	public Sprite MoneySprite;
	
	/// <summary>
	/// Set only for weapon and avatar items; other types keep the previous value, which is 0 on a
	/// fresh component.
	/// </summary>
	private long _price;
	/// <summary>
	/// Set by either video button and checked by both verify handlers, so a verify without a prior
	/// press on this slot grants nothing.
	/// </summary>
	private bool rewardVideoButtonClicked;

	private void Start()
	{
		CenterRandomButton.onClick.AddListener(OnCenterRandomButtonClick);
		ButtonCostMoney.onClick.AddListener(OnButtonCostMoneyClick);
		ButtonVideo.onClick.AddListener(() => { this.rewardVideoButtonClicked = true; });
		ButtonVideoFree.onClick.AddListener(() => { this.rewardVideoButtonClicked = true; });
		// The same component lookups are repeated in OnDestroy, so each handler added here is
		// removed there.
		var rewardVideoComponent = ButtonVideo.GetComponent<RewardVideoComponent>();
		if (rewardVideoComponent != null)
		{
			rewardVideoComponent.OnVideoVerify += OnRewardVideoOnVideoVerify;
			rewardVideoComponent.OnVideoClose += OnRewardVideoOnVideoClose;
		}
		var freeRewardVideoComponent = ButtonVideoFree.GetComponent<RewardVideoComponent>();
		if (freeRewardVideoComponent != null)
		{
			freeRewardVideoComponent.OnVideoVerify += OnRewardVideoOnVideoVerifyFree;
			freeRewardVideoComponent.OnVideoClose += OnRewardVideoOnVideoCloseFree;
		}
	}

	private void OnDestroy()
	{
		var rewardVideoComponent = ButtonVideo.GetComponent<RewardVideoComponent>();
		if (rewardVideoComponent != null)
		{
			rewardVideoComponent.OnVideoVerify -= OnRewardVideoOnVideoVerify;
			rewardVideoComponent.OnVideoClose -= OnRewardVideoOnVideoClose;
		}
		var freeRewardVideoComponent = ButtonVideoFree.GetComponent<RewardVideoComponent>();
		if (freeRewardVideoComponent != null)
		{
			freeRewardVideoComponent.OnVideoVerify -= OnRewardVideoOnVideoVerifyFree;
			freeRewardVideoComponent.OnVideoClose -= OnRewardVideoOnVideoCloseFree;
		}
	}

	public void Init(ShopUIController shopUIController, ShopManager.ShopItem shopItem, ShopItemUIState shopItemUIState)
	{
		this._shopItem = shopItem;
		this._shopUIController = shopUIController;
		this._shopItemUIState = shopItemUIState;
		if (shopItem.type == ShopManager.ShopItemType.Weapon)
		{
			CountNumberContainer.SetActive(false);
			// Weapon prices go through formatToMoneyString, while avatar prices below use plain
			// ToString.
			_price = ConfigManager.Instance.weaponConfig[shopItem.id].Price;
			CostMoneyText.text = GeneralUtils.formatToMoneyString(_price);
			RewardItemBG.sprite = RewardItemBGOrange;
			// The sprite path is built from the config's SpritePrefab; for example, a value X
			// loads GunSprite/X.png.
			RewardItemIcon.sprite = ResourceManager.Instance.LoadResource<Sprite>(
				$"GunSprite/{ConfigManager.Instance.weaponConfig[shopItem.id].SpritePrefab}.png");
		}
		else if (shopItem.type == ShopManager.ShopItemType.Avatar)
		{
			CountNumberContainer.SetActive(false);
			_price = ConfigManager.Instance.avatarConfig[shopItem.id].Price;
			CostMoneyText.text = _price.ToString();
			RewardItemBG.sprite = RewardItemBGOrange;
			RewardItemIcon.sprite = ResourceManager.Instance.LoadResource<Sprite>(
				$"AvatarSprite/{ConfigManager.Instance.avatarConfig[shopItem.id].SpritePrefab}.png");
		}
		else
		{
			// Other item types show their count and the coin sprite on a green background instead
			// of a config icon.
			CountNumberContainer.SetActive(true);
			CountNumberText.text = shopItem.count.ToString();
			RewardItemBG.sprite = RewardItemBGGreen;
			RewardItemIcon.sprite = MoneySprite;
		}

		ButtonVideoIcon.SetActive(GameConst.Instance.VideoIconState);
		ButtonFreeVideoIcon.SetActive(GameConst.Instance.VideoIconState);//免费文案按钮隐藏和展示和观看广告一样

		SetShopItemUIState(_shopItemUIState);
		var rewardVideoComponent = ButtonVideo.GetComponent<RewardVideoComponent>();
		if (rewardVideoComponent != null)
		{
			// Weapons use the get_weapon placement and every other type uses get_item.
			if (shopItem.type == ShopManager.ShopItemType.Weapon)
			{
				rewardVideoComponent.VideoLoc = "get_weapon";
			}
			else
			{
				rewardVideoComponent.VideoLoc = "get_item";
			}
		}
		var freeRewardVideoComponent = ButtonVideoFree.GetComponent<RewardVideoComponent>();//免费文案广告入口展示逻辑不变
		if (freeRewardVideoComponent != null)
		{
			if (shopItem.type == ShopManager.ShopItemType.Weapon)
			{
				freeRewardVideoComponent.VideoLoc = "get_weapon";
			}
			else
			{
				freeRewardVideoComponent.VideoLoc = "get_item";
			}
		}
	}

	/// <summary>
	/// Each case sets all seven objects, so the result does not depend on the previous state; only
	/// ButtonVideo shows the random reward view instead of the reward item.
	/// </summary>
	public void SetShopItemUIState(ShopItemUIState shopItemUIState)
	{
		this._shopItemUIState = shopItemUIState;
		switch (shopItemUIState)
		{
			case ShopItemUIState.RandomIcon:
				CenterRandomButton.gameObject.SetActive(true);
				RandomReward.SetActive(false);
				RewardItem.SetActive(false);
				ButtonVideo.gameObject.SetActive(false);
				ButtonCostMoney.gameObject.SetActive(false);
				ButtonVideoFree.gameObject.SetActive(false);
				Got.SetActive(false);
				break;
			case ShopItemUIState.ButtonCostMoney:
				CenterRandomButton.gameObject.SetActive(false);
				RandomReward.SetActive(false);
				RewardItem.SetActive(true);
				ButtonVideo.gameObject.SetActive(false);
				ButtonCostMoney.gameObject.SetActive(true);
				ButtonVideoFree.gameObject.SetActive(false);
				Got.SetActive(false);
				break;
			case ShopItemUIState.ButtonVideo:
				CenterRandomButton.gameObject.SetActive(false);
				RandomReward.SetActive(true);
				RewardItem.SetActive(false);
				ButtonVideo.gameObject.SetActive(true);
				ButtonCostMoney.gameObject.SetActive(false);
				ButtonVideoFree.gameObject.SetActive(false);
				Got.SetActive(false);
				break;
			case ShopItemUIState.ButtonVideoFree:
				CenterRandomButton.gameObject.SetActive(false);
				RandomReward.SetActive(false);
				RewardItem.SetActive(true);
				ButtonVideo.gameObject.SetActive(false);
				ButtonCostMoney.gameObject.SetActive(false);
				ButtonVideoFree.gameObject.SetActive(true);
				Got.SetActive(false);
				break;
			case ShopItemUIState.Got:
				CenterRandomButton.gameObject.SetActive(false);
				RandomReward.SetActive(false);
				RewardItem.SetActive(true);
				ButtonVideo.gameObject.SetActive(false);
				ButtonCostMoney.gameObject.SetActive(false);
				ButtonVideoFree.gameObject.SetActive(false);
				Got.SetActive(true);
				break;
		}
	}

	public void OnCenterRandomButtonClick()
	{
		// Presses outside RandomIcon do nothing, and the state is not changed here.
		if (_shopItemUIState != ShopItemUIState.RandomIcon)
			return;

		ShopManager.Instance.GetShopItemReward(_shopItem);
		_shopUIController.OnCenterRandomButtonClick(this);
		QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.OpenShopReward);
	}

	public void OnButtonCostMoneyClick()
	{
		if (_shopItemUIState != ShopItemUIState.ButtonCostMoney)
			return;

		// Money equal to the price is enough, so 500 against a price of 500 buys; otherwise a
		// not-enough-money tip is shown.
		if (InventoryManager.Instance.Money >= _price)
		{
			// The state turns to Got before the grant, so the guard above rejects any later press.
			SetShopItemUIState(ShopItemUIState.Got);
			ShopManager.Instance.GetShopItemReward(_shopItem, _price);
		}
		else
		{
			GameUIController.Instance.ShowTips("金钱不足!");
		}
	}

	public void OnRewardVideoOnVideoVerify()
	{
		// Only this handler dispatches the shop-reward quest event; the free video path below
		// grants without it.
		if (_shopItemUIState == ShopItemUIState.ButtonVideo && rewardVideoButtonClicked)
		{
			SetShopItemUIState(ShopItemUIState.Got);
			ShopManager.Instance.GetShopItemReward(_shopItem);
			GameUIController.Instance.AlreadyVideo = true;
			QuestManager.Instance.DispatchQuestEvent(QuestManager.QuestEventType.OpenShopReward);
		}
	}
	
	public void OnRewardVideoOnVideoVerifyFree()
	{
		// The free path checks its own state, so a verify from one button cannot grant while the
		// slot shows the other.
		if (_shopItemUIState == ShopItemUIState.ButtonVideoFree && rewardVideoButtonClicked)
		{
			SetShopItemUIState(ShopItemUIState.Got);
			ShopManager.Instance.GetShopItemReward(_shopItem);
			GameUIController.Instance.AlreadyVideo = true;
		}
	}

	public void OnRewardVideoOnVideoClose()
	{
	}
	
	public void OnRewardVideoOnVideoCloseFree()
	{
	}

	/// <summary>
	/// The five looks of a slot, switched by SetShopItemUIState.
	/// </summary>
	public enum ShopItemUIState
	{
		RandomIcon,
		ButtonCostMoney,
		ButtonVideo,
		ButtonVideoFree,
		Got
	}
}
