/*
 * Keeps the vibrate, sound and music switches as bit flags in one enum value, which is loaded from
 * and saved to SettingsInfo as an int. An update sets or clears the given bits and then raises the
 * event of each option it includes.
 */
using System;
using UnityEngine;

public class SettingsManager
{
    private static SettingsManager _instance;
    
    public static SettingsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SettingsManager();
            }
            return _instance;
        }
    }
    
    [Flags]
    public enum SettingsOption
    {
        Vibrate = 0b_0001,
        Sound = 0b_0010,
        Music = 0b_0100
    }
    
    /// <summary>
    /// All bits are set, so every option reads as on until Init loads the stored value.
    /// </summary>
    private SettingsOption settings = (SettingsOption)(-1);
    public SettingsOption Settings { get { return settings; } }
    
    public event Action<bool> VibrateSettingChanged;
    public event Action<bool> SoundSettingChanged;
    
    public event Action<bool> MusicSettingChanged;

    public void Init()
    {
        settings = (SettingsOption)StorageManager.Instance.storage.SettingsInfo.Settings;
    }

    public SettingsInfo SyncSettingsInfo()
    {
        return new SettingsInfo
        {
            Settings = (int)settings
        };
    }

    /// <summary>
    /// 获取某个设置的值（true/false）
    /// </summary>
    /// <param name="options">组合选项</param>
    /// <returns></returns>
    public bool GetSettingValue(SettingsOption options)
    {
        // A combined option is true only when every bit in it is set; Vibrate | Sound with only
        // Vibrate on gives false.
        return (settings & options) == options;
    }

    /// <summary>
    /// 修改选项的值
    /// </summary>
    /// <param name="options">组合选项</param>
    /// <param name="value">值（true/false）</param>
    public void UpdateSettingValue(SettingsOption options, bool value)
    {
        if (value)
        {
            settings |= options;
        }
        else
        {
            settings &= ~options;
        }

        // A combined update raises every matching event with the same value, even for a bit that
        // was already in that state.
        if ((options & SettingsOption.Vibrate) != 0)
        {
            VibrateSettingChanged?.Invoke(value);
        }

        if ((options & SettingsOption.Sound) != 0)
        {
            SoundSettingChanged?.Invoke(value);
        }

        if ((options & SettingsOption.Music) != 0)
        {
            MusicSettingChanged?.Invoke(value);
        }
    }
}
