/*
 * One cell of the avatar picker. Init stores the avatar id and the owning dialog, then draws the
 * cell from config and inventory state. Clicking an owned avatar equips it and asks the dialog to
 * redraw every cell, so the previously equipped cell drops back. Unowned avatars show a mask and
 * ignore clicks.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AvatarItemUIController : MonoBehaviour
{
    public GameObject offset;
    public GameObject bgNormal;
    public GameObject bgEquip;
    public GameObject equipText;
    public Button button;
    public Text avatarName;
    public Image previewImage;
    public GameObject bgMask;
    string _avatarID;
    AvatarDialogController _avatarDialogController;

    void Start()
    {
        button.onClick.AddListener(()=>{
            // Clicks on unowned avatars do nothing; this cell only equips and never grants.
            if(InventoryManager.Instance.Avatars.Contains(_avatarID)){
                InventoryManager.Instance.ChangeAvatar(_avatarID);
                _avatarDialogController.UpdateItemsState();
            }
        });
    }
    public void Init(AvatarDialogController avatarDialogController,string avatarID)
    {
        _avatarID = avatarID;
        _avatarDialogController = avatarDialogController;
        UpdateItemState();
    }

    public void UpdateItemState()
    {
        // Kills any running offset tween, so repeated redraws don't leave two moves competing.
        offset.transform.DOKill();
        previewImage.sprite = ResourceManager.Instance.LoadResource<Sprite>($"AvatarSprite/{ConfigManager.Instance.avatarConfig[_avatarID].SpritePrefab}.png");
        avatarName.text = ConfigManager.Instance.avatarConfig[_avatarID].Name;
        // There are three states: equipped (owned and current, raised to 30 with the badge and the
        // equip background), owned (normal background, at 0) and locked (mask shown, at 0).
        if(InventoryManager.Instance.Avatars.Contains(_avatarID)){
            bgMask.SetActive(false);
            if(InventoryManager.Instance.CurrentAvatar.Equals(_avatarID))
            {
                equipText.SetActive(true);
                bgEquip.SetActive(true);
                bgNormal.SetActive(false);
                offset.transform.DOLocalMoveY(30, 0.3f);
            }
            else
            {
                equipText.SetActive(false);
                bgEquip.SetActive(false);
                bgNormal.SetActive(true);
                offset.transform.DOLocalMoveY(0, 0.3f);
            }
        }
        else
        {
            bgMask.SetActive(true);
            equipText.SetActive(false);
            bgEquip.SetActive(false);
            bgNormal.SetActive(true);
            offset.transform.DOLocalMoveY(0, 0.3f);
        }
    }
}
