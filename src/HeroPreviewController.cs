/*
 * Keeps a preview character in step with the inventory by re-skinning one SkinnedMeshRenderer for
 * the avatar and showing the weapon as two gun instances, one per hand. Init subscribes to the
 * inventory's avatar, weapon and weapon-skin events and applies the current avatar and weapon
 * once. Each handler reads the inventory again and calls the matching Change method. Avatar swaps
 * bind the new mesh to the preview's existing bones by name, and weapon swaps destroy both guns
 * and recreate them with the stored skin material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeroPreviewController : MonoBehaviour
{
    [Header("左手枪挂点")]
    public Transform LeftGunPoint;
    [Header("右手枪挂点")]
    public Transform RightGunPoint;

    [Header("玩家动画")]
    public Animator PlayerAnimator;

    [Header("默认玩家动画控制器")]
    public RuntimeAnimatorController DefaultController;

    [Header("玩家SkinnedMeshRenderer")]
    public SkinnedMeshRenderer MeshRenderer;

    private GameObject leftGun;
    private GameObject rightGun;

    private void Awake()
    {
        Init();
    }

    private void OnDestroy()
    {
        // Removes the handlers added in Init, so later inventory events no longer call into this
        // destroyed component.
        InventoryManager.Instance.CurrentAvatarChanged -= AvatarChanged;
        InventoryManager.Instance.CurrentWeaponChanged -= WeaponChanged;
        InventoryManager.Instance.CurrentWeaponSkinChanged -= WeaponSkinChanged;
    }

    public void Init()
    {
        // A repeated Init replaces the handlers rather than adding them twice.
        InventoryManager.Instance.CurrentAvatarChanged -= AvatarChanged;
        InventoryManager.Instance.CurrentWeaponChanged -= WeaponChanged;
        InventoryManager.Instance.CurrentWeaponSkinChanged -= WeaponSkinChanged;
        InventoryManager.Instance.CurrentAvatarChanged += AvatarChanged;
        InventoryManager.Instance.CurrentWeaponChanged += WeaponChanged;
        InventoryManager.Instance.CurrentWeaponSkinChanged += WeaponSkinChanged;

        // Only the avatar and weapon are applied here; the weapon's skin is set inside
        // ChangeWeapon.
        ChangeAvatar(InventoryManager.Instance.CurrentAvatar);
        ChangeWeapon(InventoryManager.Instance.CurrentWeapon);
    }

    public void AvatarChanged()
    {
        ChangeAvatar(InventoryManager.Instance.CurrentAvatar);
    }

    public void ChangeAvatar(string avatarID)
    {
        // A null or empty ID leaves the current avatar as it is; an unknown ID only logs.
        if (string.IsNullOrEmpty(avatarID))
        {
            return;
        }
        if (ConfigManager.Instance.avatarConfig.ContainsKey(avatarID))
        {
            AvatarConfig avatarConfig = ConfigManager.Instance.avatarConfig[avatarID];
            // Only the prefab's SkinContainer is used, as the source of the new mesh and of the
            // bone names to match.
            SkinContainer skinContainer = ResourceManager.Instance.LoadResource(string.Format("Avatar/{0}.prefab", ConfigManager.Instance.avatarConfig[avatarID].ScenePrefab)).GetComponent<SkinContainer>();
            Mesh mesh = skinContainer.mesh;
            SkinnedMeshRenderer skinnedMesh = skinContainer.skinnedMeshRenderer;
            ChangeAvatar(mesh, skinnedMesh);
        }else {
            Debug.Log(string.Format("没有找到Avatar({0})", avatarID));
        }
    }
    private void ChangeAvatar(Mesh ChangeMesh, SkinnedMeshRenderer ChangeSkin)
    {
        // The destination bones are the preview renderer's current ones, so the new mesh is driven
        // by the preview's own skeleton.
        Transform[] bonesDst = this.MeshRenderer.bones;
        Transform[] bonesSrc = ChangeSkin.bones;
        List<Transform> updateTransform = new List<Transform>();

        for (int index = 0; index < bonesSrc.Length; index++)
        {
            // Each source bone takes the first destination bone with the same name, or none, so
            // the indexes stay those of the bind poses.
            Transform bone = null;
            for (int j = 0; j < bonesDst.Length; j++)
            {
                if (bonesSrc[index].name.Equals(bonesDst[j].name))
                {
                    bone = bonesDst[j];
                    break;
                }
            }
            // E.g. source bones [Hips, Spine, Head] against destination [Head, Hips, Hand] give
            // [Hips, null, Head], because Spine has no match.
            updateTransform.Add(bone);
        }
        MeshRenderer.bones = updateTransform.ToArray();

        MeshRenderer.sharedMesh = ChangeMesh;
    }
    
    public void WeaponChanged()
    {
        ChangeWeapon(InventoryManager.Instance.CurrentWeapon);
    }

    public void ChangeWeapon(string weaponID)
    {
        // An empty ID falls back to the Pistol prefab, with no config lookup and no skin material.
        if(string.IsNullOrEmpty(weaponID)) 
        {
            if(leftGun)
            {
                Destroy(leftGun);
            }
            if(rightGun)
            {
                Destroy(rightGun);
            }
            GameObject weaponPrefab = ResourceManager.Instance.LoadResource(string.Format("Gun/{0}.prefab", "Pistol"));
            leftGun = GameObject.Instantiate(weaponPrefab, LeftGunPoint);
            rightGun = GameObject.Instantiate(weaponPrefab, RightGunPoint);

            GeneralUtils.ChangeLayer(leftGun.transform, LayerMask.NameToLayer("HeroPreview"), true);
            GeneralUtils.ChangeLayer(rightGun.transform, LayerMask.NameToLayer("HeroPreview"), true);
            return ;
        }
        // An unknown ID only logs and keeps the current guns.
        if (ConfigManager.Instance.weaponConfig.ContainsKey(weaponID))
        {
            if(leftGun)
            {
                Destroy(leftGun);
            }
            if(rightGun)
            {
                Destroy(rightGun);
            }

            GameObject weaponPrefab = ResourceManager.Instance.LoadResource(string.Format("Gun/{0}.prefab", ConfigManager.Instance.weaponConfig[weaponID].ScenePrefab));
            // Defaults to skin 0 when no skin is stored for this weapon; the index selects from
            // each gun's WeaponMaterials.
            int skinIndex = 0;

            if(InventoryManager.Instance.CurrentWeaponSkin.ContainsKey(weaponID)) {
                skinIndex = InventoryManager.Instance.CurrentWeaponSkin[weaponID];
            }
            // Each hand gets its own instance of the same prefab under its gun point.
            leftGun = GameObject.Instantiate(weaponPrefab, LeftGunPoint);
            rightGun = GameObject.Instantiate(weaponPrefab, RightGunPoint);

            WeaponController rightWeaponController = rightGun.GetComponent<WeaponController>();
            rightWeaponController.WeaponMeshRenderer.material = rightWeaponController.WeaponMaterials[skinIndex];
            WeaponController leftWeaponController = leftGun.GetComponent<WeaponController>();
            leftWeaponController.WeaponMeshRenderer.material = leftWeaponController.WeaponMaterials[skinIndex];

            GeneralUtils.ChangeLayer(leftGun.transform, LayerMask.NameToLayer("HeroPreview"), true);
            GeneralUtils.ChangeLayer(rightGun.transform, LayerMask.NameToLayer("HeroPreview"), true);

        }else{
            Debug.Log(string.Format("没有找到Weapon({0})", weaponID));
        }
    }

    public void WeaponSkinChanged()
    {
        // Looks up the stored skin of the current weapon and repaints both existing guns; no guns
        // are recreated.
        ChangeWeaponSkin(InventoryManager.Instance.CurrentWeaponSkin[InventoryManager.Instance.CurrentWeapon]);
    }

    public void ChangeWeaponSkin(int skinIndex)
    {

        // Each hand is checked on its own, so a gun without a WeaponController is left unchanged.
        WeaponController weaponController = leftGun.GetComponent<WeaponController>();
        if(weaponController != null)
        {
            weaponController.WeaponMeshRenderer.material = weaponController.WeaponMaterials[skinIndex];
        }

        WeaponController rightWeaponController = rightGun.GetComponent<WeaponController>();
        if(rightWeaponController != null)
        {
            rightWeaponController.WeaponMeshRenderer.material = rightWeaponController.WeaponMaterials[skinIndex];
        }

    }
}
