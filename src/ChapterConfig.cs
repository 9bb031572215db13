/*
 * Holds a chapter's scene prefab and levels; LevelCount reads Level.Count.
 */
using System.Collections.Generic;

public struct ChapterConfig
{
    public string ScenePrefab;
    public List<LevelConfig> Level;

    public int LevelCount => Level.Count;
}
