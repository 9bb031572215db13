/*
 * Shows the start and end map images for the current chapter. Outside normal mode, or in a fake
 * chapter, it instead hides the map by zeroing its canvas group's alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 地图UIController
/// </summary>
public class MapUIController : MonoBehaviour
{
    public Image startMapImage;
    public Image endMapImage;

    public List<Sprite> MapSprites;

    public void Awake()
    {
        if (null == startMapImage ||
                null == endMapImage)
        {
            Debug.LogWarning("UI:MapSubLevels: null Image reference");
        }
    }

    public void Start()
    {
        //隐藏培训模式地图
        if(GameUIController.Instance.gameController.gameMode != GameMode.Normal || GameLevelManager.Instance.isFakeChapter())
        {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if(canvasGroup != null)
            {
                canvasGroup.alpha = 0;
            }
        }
        else
        {
            Refresh();
        }
        
    }

    public void Refresh()
    {
        if (MapSprites == null)
        {
            return;
        }
        // The chapter number becomes a 0-based start index that never goes below 0, and the end
        // index is the next one. Both clamp to the last sprite, so with chapter 3 and three
        // sprites, start is 2 and end 3 clamps to 2.
        var startChapter = Mathf.Max(GameLevelManager.Instance.chapter - 1, 0) ;
        var endChapter = startChapter + 1;
        startMapImage.sprite = MapSprites[MapSprites.Count > startChapter ? startChapter : MapSprites.Count - 1];
        endMapImage.sprite = MapSprites[MapSprites.Count > endChapter ? endChapter : MapSprites.Count - 1];
    }
}
