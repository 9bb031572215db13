/// <summary>
/// Groups saved game state: level, settings, inventory, quest, monopoly, endless and save info,
/// plus counters.
/// </summary>
public class Storage
{
    public UserLevelInfo LevelInfo;
    public SettingsInfo SettingsInfo;
    public InventoryInfo InventoryInfo;
    public QuestInfo QuestInfo;
    public long LoginRewardTimeStamp;
    public MonopolyInfo MonopolyInfo;
    public EndlessInfo EndlessInfo;
    public SaveInfo SaveInfo;
    public int restartGame;
    public int fireCount;
}
