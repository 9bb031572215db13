/// <summary>
/// Holds a quest's type, event type, counts, reward, Got flag and text.
/// </summary>
public class QuestConfig
{
    public int QuestType;
    public int QuestEventType;
    public int Count;
    public int ReachedCount;
    public int RewardType;
    public long RewardCount;
    public bool Got;
    public string ShowText;
}
