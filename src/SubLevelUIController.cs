/*
 * Shows a row of sub-level markers, one Image per entry in gameController.Director, with the
 * finished sprite for entries before the first one whose state is Playing and the unfinished
 * sprite for the rest. Refresh destroys and rebuilds the markers, while UpdateSubLevel only swaps
 * sprites on the existing ones and falls back to Refresh when none exist yet.
 */
using UnityEngine;
using UnityEngine.UI;

public class SubLevelUIController : MonoBehaviour
{
    public Sprite finishedSubLevelSprite;
    public Sprite unfinishedSubLevelSprite;
    public GameObject subLevelPrefab;

    public GameController gameController;

    private Image[] subLevels;

    /// <summary>
    /// Only logs warnings for unassigned references; the component keeps running.
    /// </summary>
    public void Awake()
    {
        if (null == finishedSubLevelSprite || null == unfinishedSubLevelSprite)
        {
            Debug.LogWarning("UI:SubLevel: null Sprite reference");
        }

        if (null == subLevelPrefab)
        {
            Debug.LogWarning("UI:SubLevel: null Prefab reference");
        }

        if (null == gameController)
        {
            Debug.LogWarning("UI:SubLevel: null GameController reference");
        }
    }

    // Start is called before the first frame update
    public void Start()
    {
        Refresh();
    }

    public void UpdateSubLevel()
    {
        if (subLevels == null || subLevels.Length == 0)
        {
            Refresh();
            return;
        }

        int finishedLevelCount = GetFinishedSubLevelCount();

        if (subLevels != null && subLevels.Length != 0)
        {
            for (int i = 0; i < subLevels.Length; ++i)
            {
                if (subLevels[i] != null)
                {
                    if (finishedLevelCount > i)
                    {
                        subLevels[i].sprite = finishedSubLevelSprite;
                    }
                    else
                    {
                        subLevels[i].sprite = unfinishedSubLevelSprite;
                    }
                }
            }
        }
    }

    public void Refresh()
    {
        // delete the previous images
        if (subLevels != null && subLevels.Length != 0)
        {
            foreach (Image subLevel in subLevels)
            {
                if (subLevel != null)
                {
                    Destroy(subLevel.gameObject);
                }
            }
        }

        var finishedLevelCount = GetFinishedSubLevelCount();
        var levelCount = gameController.Director.Length;

        if (levelCount > 0)
        {
            subLevels = new Image[levelCount];
            for (int i = 0; i < levelCount; ++i)
            {
                // Each marker is spawned as a child of this object; if the prefab has no Image the
                // slot stays null and both sprite loops skip it.
                subLevels[i] = GameObject.Instantiate(subLevelPrefab, this.transform).GetComponent<Image>();
                if (subLevels[i] != null)
                {
                    if (finishedLevelCount > i)
                    {
                        subLevels[i].sprite = finishedSubLevelSprite;
                    }
                    else
                    {
                        subLevels[i].sprite = unfinishedSubLevelSprite;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the index of the first Director entry whose state is Playing, the full length when
    /// none is playing, and 0 when the array is empty. Example: with four entries and index 2
    /// playing it returns 2, so markers 0 and 1 get the finished sprite; with none playing all four
    /// do.
    /// </summary>
    private int GetFinishedSubLevelCount()
    {
        if (gameController.Director.Length != 0)
        {
            for (int i = 0; i < gameController.Director.Length; ++i)
            {
                if (gameController.Director[i].state == UnityEngine.Playables.PlayState.Playing)
                {
                    return i;
                }
            }
            return gameController.Director.Length;
        }
        return 0;
    }
}
