/*
 * Renders one weapon entry in the weapon dialog list: its sprite from the config's SpritePrefab,
 * plus an equipped or normal background. Clicking an owned weapon equips it and asks the owning
 * dialog to refresh every entry and the stats.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WeaponItemUIController : MonoBehaviour
{
    public GameObject bgNormal;
    public GameObject bgEquip;

    public Button button;
    public Image previewImage;

    private string _weaponID;
    private WeaponDialogController _weaponDialogController;

    void Start()
    {
        button.onClick.AddListener(() => {
            if (InventoryManager.Instance.Weapons.Contains(_weaponID))
            {
                InventoryManager.Instance.ChangeWeapon(_weaponID);
                _weaponDialogController.UpdateItemsState();
            }
        });

      
    }

    /// <summary>
    /// Must be called before the entry is clicked or refreshed, since both read _weaponID and the
    /// dialog reference.
    /// </summary>
    public void Init(WeaponDialogController weaponDialogController, string weaponID)
    {
        _weaponID = weaponID;
        _weaponDialogController = weaponDialogController;

        UpdateItemState();
    }

    public void UpdateItemState()
    {
        previewImage.sprite = ResourceManager.Instance.LoadResource<Sprite>(string.Format("GunSprite/{0}.png", ConfigManager.Instance.weaponConfig[_weaponID].SpritePrefab));

        // Exactly one of the two backgrounds is shown, chosen by whether this entry is the
        // equipped weapon.
        if (InventoryManager.Instance.CurrentWeapon.Equals(_weaponID))
        {
            bgEquip.SetActive(true);
            bgNormal.SetActive(false);
        }
        else
        {
            bgEquip.SetActive(false);
            bgNormal.SetActive(true);
        }
    }

}
