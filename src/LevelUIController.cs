/*
 * Rebuilds a chapter's row of level markers from the game level manager, on Start and whenever
 * Refresh is called. Refresh turns the 1-based level into a 0-based index and destroys the markers
 * from the previous build. It then creates LevelCount new markers and passes each its finished,
 * current and boss flags.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using DG.Tweening;

/// <summary>
/// 当前Chapter内的关卡数目和状态
/// </summary>
public class LevelUIController : MonoBehaviour
{
    public GameObject levelItemPrefab;

    //Level Items
    private GameObject[] levelItems;

    public void Awake()
    {
        if (null == levelItemPrefab)
        {
            Debug.LogWarning("UI:SubLevel: null Prefab reference");
            return;
        }
    }

    public void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        // For example, level 3 gives index 2, so markers 0 and 1 are finished, marker 2 is current
        // and the rest are neither.
        int level = GameLevelManager.Instance.level - 1;
        // A null level list returns before the old markers are destroyed, so they stay on screen.
        if (GameLevelManager.Instance.currentChapterConfig.Level == null)
        {
            return;
        }
        int levelCount = GameLevelManager.Instance.currentChapterConfig.LevelCount;

        if (null != levelItems &&
            levelItems.Length > 0)
        {
            foreach (var item in levelItems)
            {
                if (item != null)
                {
                    Destroy(item);
                }
            }
        }

        if (levelCount > 0)
        {
            levelItems = new GameObject[levelCount];
            for (int i = 0; i < levelCount; i++)
            {
                levelItems[i] = Instantiate(levelItemPrefab, transform);
                LevelItemUIController itemUIController = levelItems[i].GetComponent<LevelItemUIController>();
                // Level is indexed for every i below LevelCount, so it must hold at least that
                // many entries.
                bool isBossLevel = GameLevelManager.Instance.currentChapterConfig.Level[i].IsBossLevel;
                if (null != itemUIController)
                {
                    itemUIController.Init(level > i, level == i, isBossLevel);
                }
            }
        }
    }
}
