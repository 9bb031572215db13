/*
 * Shows one weapon model in a preview: ChangeGun replaces the current instance with the configured
 * prefab, moves it to the WeaponPreview layer and adds an Animator running rotateController.
 */
using UnityEngine;

public class WeaponPreviewController : MonoBehaviour
{
    public RuntimeAnimatorController rotateController;
    
    string currentWeaponID;

    GameObject currentWeapon;

    public void ChangeGun(string weaponID)
    {
        // Asking for the weapon already shown does nothing, so the model and its animation are not
        // restarted.
        if (!string.IsNullOrEmpty(currentWeaponID) && currentWeaponID.Equals(weaponID))return;
        if(currentWeapon != null)
        {
            Destroy(currentWeapon);
        }
        currentWeaponID = weaponID;

        var weaponPrefab = ResourceManager.Instance.LoadResource($"Gun/{ConfigManager.Instance.weaponConfig[weaponID].ScenePrefab}.prefab");
        currentWeapon = Instantiate(weaponPrefab,this.transform);
        GeneralUtils.ChangeLayer(currentWeapon.transform, LayerMask.NameToLayer("WeaponPreview"), true);
        var animator = currentWeapon.AddComponent<Animator>();
        animator.runtimeAnimatorController = rotateController;
        // CullUpdateTransforms stops the animator from updating transforms while the renderers are
        // offscreen.
        animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
    }
}
