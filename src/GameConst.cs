/*
 * Exposes gameplay and advertising settings through a lazily created singleton. Almost every
 * property reads a JSON token tree held by ConfigManager.Instance.BaseConfig and falls back to a
 * hard-coded default when an entry is missing. Nothing is cached: each getter walks the tree again
 * on every access, so callers always see the config as it stands at that moment. The earlier
 * getters check only the top-level key. The later ones read a field inside a group object such as
 * "game_control", "original_ad_control", "halfscreen_control" or "daoliang_control", and they
 * check every level of the path. AuditStatus and BaseConfigJson read ClassifyConfManager instead.
 */
using System;
using Cinemachine;
using HedgehogTeam.EasyTouch;
using ElreRel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Object = System.Object;
using Random = System.Random;

/// <summary>
/// The class holds only three instance fields of its own. Every other value comes from the config
/// managers at the moment a property is read.
/// </summary>
public class GameConst
{
    
    /// <summary>
    /// 单例
    /// </summary>
    private static GameConst _instance;
    /// <summary>
    /// The instance is created on the first read and reused after that. The instance fields below
    /// therefore keep their values for all callers that go through Instance.
    /// </summary>
    public static GameConst Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameConst();
            }
            return _instance;
        }
    }
/// <summary>
/// 子弹数量
/// </summary>
    public const int GAME_BULLET_COUNT = 5;

    /// <summary>
    /// Starts at 0, and nothing in this class reads or writes it. Its value is whatever callers
    /// store through Instance.
    /// </summary>
    public int CounterLevelFullScreenParamNum;

    /// <summary>
    /// Like the field above, it starts at 0 and is only read or changed by callers outside this
    /// class.
    /// </summary>
    public int CounterRestartFullScreenParamTime;
    
    /// <summary>
    /// GAME_BULLET_COUNT above is a const, so the compiler copies its value into each call site.
    /// This field is read at runtime instead, and its 500 can be reassigned through Instance.
    /// </summary>
    public int BOSS_REWARD = 500;

    /// <summary>
    /// 多久恢复一次血
    /// </summary>
    public int autoRecoveryHPTimer
    {
        // Reads BaseConfig["blood"]["value"]["cost"] and falls back to 3. Only "blood" itself is
        // tested. Whenever that key exists, the config must also carry a "value" object holding a
        // numeric "cost", or the chained indexing or int conversion throws instead of reaching the
        // fallback.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["blood"] != null)
                {
                    return (int)ConfigManager.Instance.BaseConfig["blood"]["value"]["cost"];
                }
            }
            return 3;
        }
    }
    
    
    /// <summary>
    /// 获取基础配置的JSON
    /// </summary>
    public string BaseConfigJson
    {
        get
        {
            // With no GameValue, the error is logged with the current version and null is
            // returned. Callers must treat null as "no config".
            if (ClassifyConfManager.Instance.GameValue == null)
            {
                Debug.LogError("GameValue配置出错，版本:" + GameConfig.Instance.Version);
                return null;
            }
            // The JSON is whatever GameValue's ToString() yields. No check of its form is made
            // here.
            return ClassifyConfManager.Instance.GameValue.ToString();
        }
    }

    /// <summary>
    /// 视频按钮状态开关
    /// </summary>
    public bool VideoIconState
    {
        // Returns true unless a "showad" entry exists with a value below 1, so a missing config or
        // key counts as on. For example, a value of 0 gives false, while 1 or 2 gives true. Here
        // "value" itself is converted to int, so it must be a plain number and not an object.
        get
        {
            return ConfigManager.Instance.BaseConfig == null || ConfigManager.Instance.BaseConfig["showad"] == null || (int) ConfigManager.Instance.BaseConfig["showad"]["value"] >= 1;
        }
    }
        

    /// <summary>
    /// 关卡全屏广告 参数
    /// </summary>
    public JObject LevelFullScreenParam
    {
        // When "level_full_ad" exists, its "value" is cast straight to JObject, so it must be a
        // JSON object. Only the top-level key is checked before the cast.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["level_full_ad"] != null)
                {
                    return (JObject)ConfigManager.Instance.BaseConfig["level_full_ad"]["value"];
                }
            }
            // The fallback object is built anew on each read, so any changes a caller makes to it
            // are lost on the next access.
            JObject json  = new JObject();
            json.Add("num", 1);
            json.Add("start", 1);
            json.Add("switch", 1);
            return json;
        }
    }


    /// <summary>
    /// 重新开始全屏广告
    /// </summary>
    public JObject RestartFullScreenParam
    {
        // Uses the same lookup as LevelFullScreenParam, under "restart_full_ad". Its fallback
        // carries start, switch and time but no num. Any key a caller reads must therefore exist
        // both in the configured object and in this default to work in both cases.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["restart_full_ad"] != null)
                {
                    return (JObject)ConfigManager.Instance.BaseConfig["restart_full_ad"]["value"];
                }
            }
            JObject json  = new JObject();
            json.Add("start", 1);
            json.Add("switch", 1);
            json.Add("time", 2);
            return json;
        }
    }
    
    /// <summary>
    /// 教程显示
    /// </summary>
    public bool TutorialState
    {
        // Follows the same on-by-default rule as VideoIconState, keyed on "fish". A missing config
        // or key gives true; a numeric value of 0 or less gives false.
        get
        {
            return ConfigManager.Instance.BaseConfig == null || ConfigManager.Instance.BaseConfig["fish"] == null || (int) ConfigManager.Instance.BaseConfig["fish"]["value"] >= 1;
        }
    }

    /// <summary>
    /// Returns the "level_reward_ad_switcher" object from config, or a default object. In the
    /// default, "rate" is added as a float token, so a caller reading it with a float conversion
    /// gets 0.1.
    /// </summary>
    public JObject LevelRewardAdSwitcher
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["level_reward_ad_switcher"] != null)
                {
                    return (JObject)ConfigManager.Instance.BaseConfig["level_reward_ad_switcher"]["value"];
                }
            }
            JObject json  = new JObject();
            json.Add("switch", 1);
            json.Add("start", 5);
            json.Add("rate", 0.1f);
            return json;
        }
    }

    /// <summary>
    /// 广告开屏
    /// </summary>
    public JObject OpenSplashAdConfig
    {
        // The fallback has only switch and time. Any other key a caller reads can come only from a
        // configured "open_ad_config" object.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["open_ad_config"] != null)
                {
                    return (JObject)ConfigManager.Instance.BaseConfig["open_ad_config"]["value"];
                }
            }
            JObject json = new JObject();
            json.Add("switch", 1);
            json.Add("time", 2);
            return json;
        }
    }
    
    /// <summary>
    /// 任务解锁
    /// </summary>
    public int UnlockQuestFeature
    {
        // This getter and the next four convert "value" itself to int and check only the top-level
        // key. If the key is present but "value" is missing or is an object, the conversion throws
        // rather than falling back.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["mission"] != null)
                {
                    return (int) ConfigManager.Instance.BaseConfig["mission"]["value"];
                }
            }
            return 4;
        }
    }
    
    /// <summary>
    /// 大富翁解锁
    /// </summary>
    public int UnlockMonopolyFeature
    {
        // When "monopoly" is absent the result is 5. Because nothing is cached, a config that
        // loads later changes the answer on the next read.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["monopoly"] != null)
                {
                    return (int) ConfigManager.Instance.BaseConfig["monopoly"]["value"];
                }
            }
            return 5;
        }
    }
    
    /// <summary>
    /// 基地解锁
    /// </summary>
    public int UnlockBaseFeature
    {
        // Each read queries the config again, so a "base_construction" value that arrives after
        // startup takes effect on the next access without any reset.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["base_construction"] != null)
                {
                    return (int) ConfigManager.Instance.BaseConfig["base_construction"]["value"];
                }
            }
            return 10000;
        }
    }
    
    
    /// <summary>
    /// 无尽解锁
    /// </summary>
    public int EndlessFeature
    {
        // Keyed on "endless". As with the other unlock getters, the returned number is compared by
        // callers, not inside this class.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["endless"] != null)
                {
                    return (int) ConfigManager.Instance.BaseConfig["endless"]["value"];
                }
            }
            return 6;
        }
    }
    /// <summary>
    /// 试用枪械所需关卡
    /// </summary>
    public int TrialWeaponLevel
    {
        // The key read is "passtime", which does not match the property name. Config entries for
        // this setting must be placed under that key.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["passtime"] != null)
                {
                    return (int) ConfigManager.Instance.BaseConfig["passtime"]["value"];
                }
            }
            return 1;
        }
    }

    /// <summary>
    /// 广告全屏
    /// </summary>
    public JObject CloseFullScreen {
        // The config key must match "close_pupop_fullscreen" exactly. In the fallback,
        // get_skin_skip_ad is 1 and try_weapon_skip_ad is 0.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["close_pupop_fullscreen"] != null)
                {
                    return (JObject)ConfigManager.Instance.BaseConfig["close_pupop_fullscreen"]["value"];
                }
            }
            JObject json  = new JObject();
            json.Add("try_weapon_skip_ad", 0);
            json.Add("get_skin_skip_ad", 1);
            json.Add("switch", 1);
            return json;
        }
    }

    
    /// <summary>
    /// In the default, "reward" is the string "13" rather than a number. A caller reading this
    /// field must therefore accept a string token.
    /// </summary>
    public JObject LoginReward
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null)
            {
                if (ConfigManager.Instance.BaseConfig["login_reward"] != null)
                {
                    return (JObject)ConfigManager.Instance.BaseConfig["login_reward"]["value"];
                }
            }
            JObject json  = new JObject();
            json.Add("start", 5);
            json.Add("reward", "13");
            return json;
        }
    }
    
    /// <summary>
    /// 审核状态
    /// </summary>
    public int AuditStatus
    {
        // Passes straight through to ClassifyConfManager with no fallback. Unlike the readers
        // around it, it does not depend on BaseConfig being loaded.
        get
        {
            return ClassifyConfManager.Instance.AuditStatus ;
        }
    }
    
    /// <summary>
    /// 点击更多游戏
    /// </summary>
    public int EnterMoregame
    {
        // From here on, each getter reads a field inside a group object and tests every level of
        // the path with short-circuit &&. A missing config, group, "value" or field therefore
        // yields the default instead of throwing. Only a field that is present but of an
        // unconvertible type can still make the cast fail.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["game_control"] != null
                && ConfigManager.Instance.BaseConfig["game_control"]["value"] != null
                && ConfigManager.Instance.BaseConfig["game_control"]["value"]["enter_moregame"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["game_control"]["value"]["enter_moregame"]  ;
            }
            return 0;
        }
    }

    /// <summary>
    /// 退出秀包
    /// </summary>
    public int ExitShowFullscreen
    {
        // Uses the same "game_control" group as EnterMoregame. Each getter walks the path again,
        // so reading several fields means several full lookups.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["game_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["game_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["game_control"]["value"]["exit_show_fullscreen"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["game_control"]["value"]["exit_show_fullscreen"]  ;
            }
            return 0;
        }
    }

    /// <summary>
    /// 资料授权屏幕
    /// </summary>
    public int PrivacyAgreementShow
    {
        // Defaults to 0 when absent. With no config loaded, every 0/1 switch in these groups reads
        // as off, which is the opposite of the VideoIconState and TutorialState rule.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["game_control"] != null
                && ConfigManager.Instance.BaseConfig["game_control"]["value"] != null
                && ConfigManager.Instance.BaseConfig["game_control"]["value"]["privacy_agreement_show"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["game_control"]["value"]["privacy_agreement_show"]  ;
            }
            return 0;
        }
    }

    /// <summary>
    /// 跳转秀包
    /// </summary>
    public int JumpMoregameShow
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["game_control"] != null
                && ConfigManager.Instance.BaseConfig["game_control"]["value"] != null
                && ConfigManager.Instance.BaseConfig["game_control"]["value"]["jump_moregame_show"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["game_control"]["value"]["jump_moregame_show"]  ;
            }
            return 0;
        }
    }

    /// <summary>
    /// 开屏切换比例
    /// </summary>
    public float OpenscreenSwitchInterval
    {
        // Read with a float conversion, so an integer in the config works as well. For example, 3
        // reads as 3f and 0.5 as 0.5f.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["game_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["game_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["game_control"]["value"]["openscreen_switch_interval"] != null)
            {
                return (float)ConfigManager.Instance.BaseConfig["game_control"]["value"]["openscreen_switch_interval"]  ;
            }
            return 0f;
        }
    }
    
    /// <summary>
    /// 每天跳转次数限制
    /// </summary>
    public int EverydayJumpTimes
    {
        // This is the first of the "original_ad_control" readers. A missing entry reads as 0, the
        // same as an explicit 0 in the config, so callers cannot tell the two cases apart.
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["everyday_jump_times"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["everyday_jump_times"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 首页底部广告是否展示
    /// </summary>
    public int BottomAdShow
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["bottom_ad_show"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["bottom_ad_show"] ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 首页底部广告点击概率
    /// </summary>
    public int BottomClickRate
    {
        get
        {
            // Returned as an int, so a fractional value in the config does not come through as a
            // fraction. It must be stored as a whole number to be read as intended.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["bottom_click_rate"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["bottom_click_rate"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 首页底部广告延时关闭
    /// </summary>
        public int BottomCloseDelayed
    {
        get
        {
            // This delay is an int, whereas ButtonDelayed and the halfscreen delays are floats.
            // Only those float settings can carry fractions of a unit.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["bottom_close_delayed"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["bottom_close_delayed"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 创意宝箱广告频繁点击
    /// </summary>
    public int OriginalClickRate
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["original_click_rate"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["original_click_rate"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 创意宝箱广告显示延时关闭
    /// </summary>
    public int OriginalCloseDelayed
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["original_close_delayed"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["original_close_delayed"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 游戏死亡出现概率
    /// </summary>
    public float GameOverShow
    {
        get
        {
            // Read as a float from "original_ad_control". An integer stored here, such as 1, reads
            // as 1f.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["game_over_show"] != null)
            {
                return (float)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["game_over_show"]  ;
            }
            return 0f;
        }
    }
    
    /// <summary>
    /// 试用开始界面展示
    /// </summary>
        public int SkinShow
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["skin_show"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["skin_show"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 绑定平台半秒延时关闭
    /// </summary>
    public float ButtonDelayed
    {
        get
        {
            // Read with a float conversion like GameOverShow, and 0f when any level of the path is
            // missing.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["button_delayed"] != null)
            {
                return (float)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["button_delayed"]  ;
            }
            return 0f;
        }
    }
    
    /// <summary>
    /// 游戏结束
    /// </summary>
    public int GameoverStartLevel
    {
        get
        {
            // halfscreen_gameover_start_level reads a key of the same name under
            // "halfscreen_control". The two are configured independently and do not fall back to
            // each other.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gameover_start_level"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gameover_start_level"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 游戏结束点击间隔
    /// </summary>
    public int GameoverInterval
    {
        get
        {
            // Pairs with halfscreen_gameover_interval, which reads "gameover_interval" from the
            // "halfscreen_control" group. Changing one leaves the other untouched.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gameover_interval"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gameover_interval"]  ;
            }
            return 0;
        }
    }

    /// <summary>
    /// 点击减半秒
    /// </summary>
    public int CloseSwitchRate
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["close_switch_rate"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["close_switch_rate"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 是否开启举报
    /// </summary>
    public int ReportAdShow
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["report_ad_show"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["report_ad_show"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 游戏时长间隔
    /// </summary>
    public int GameTimeInterval
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["game_time_interval"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["game_time_interval"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 防骂停功能概率
    /// </summary>
    public JArray GuideShow
    {
        get
        {
            // Unlike the numeric readers, this one falls back to null, so callers must check for
            // null before indexing. A field that is present is cast to JArray and must be a JSON
            // array.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["guide_show"] != null)
            {
                return (JArray)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["guide_show"]  ;
            }
            return null;
        }
    }   
    
    
    /// <summary>
    /// 进入小米盒子后开启自动上报时间点
    /// </summary>
    public int AutomateReportTime
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["automate_report_time"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["automate_report_time"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 是否开启自动跳转功能
    /// </summary>
    public int AutoJump
    {
        get
        {
            // AutoJump, AutoJumpInterval and AutoJumpRate are separate fields. Each defaults to 0
            // on its own, so a config that sets only one leaves the other two at 0.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["auto_jump"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["auto_jump"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 自动跳转轮询失败间隔
    /// </summary>
    public int AutoJumpInterval
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["auto_jump_interval"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["auto_jump_interval"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 自动跳转跳转比例
    /// </summary>
    public int AutoJumpRate
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["auto_jump_rate"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["auto_jump_rate"]  ;
            }
            return 0;
        }
    }
    /// <summary>
    /// 首页底部广告刷新时间
    /// </summary>
        public int RefreshTime
    {
        get
        {
            // This is the only reader of the "banner_control" group. banner_interval further down
            // reads "game_control" instead.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["banner_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["banner_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["banner_control"]["value"]["refresh_time"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["banner_control"]["value"]["refresh_time"]  ;
            }
            return 0;
        }
    }

    /// <summary>
    /// 客服开关
    /// </summary>
    public int KefuIsOpen
    {
        get
        {
            // A numeric reader in the "feedback_control" group. Its sibling QQCode in the same
            // group returns a string.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["feedback_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["feedback_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["feedback_control"]["value"]["kefu_is_open"] != null)
            {
                return (int) ConfigManager.Instance.BaseConfig["feedback_control"]["value"]["kefu_is_open"];
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 外呼QQ号
    /// </summary>
        public string QQCode
    {
        get
        {
            // The string cast turns a numeric token into its text, so this field may be stored in
            // the config as either a number or a string.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["feedback_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["feedback_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["feedback_control"]["value"]["qq_code"] != null)
            {
                return (string) ConfigManager.Instance.BaseConfig["feedback_control"]["value"]["qq_code"];
            }
            return "100000001";
        }
    }

    
    /// <summary>
    /// banner广告显示间隔
    /// </summary>
    public float banner_interval
    {
        get
        {
            // Read from "game_control", not from "banner_control" where RefreshTime lives. The two
            // groups must be edited separately.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["game_control"] != null
                && ConfigManager.Instance.BaseConfig["game_control"]["value"] != null
                && ConfigManager.Instance.BaseConfig["game_control"]["value"]["banner_interval"] != null)
            {
                return (float)ConfigManager.Instance.BaseConfig["game_control"]["value"]["banner_interval"]  ;
            }
            return 0f;
        }
    }
    
    /// <summary>
    /// 半屏广告显示间隔
    /// </summary>
    public float halfscreen_interval
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["game_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["game_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["game_control"]["value"]["halfscreen_interval"] != null)
            {
                return (float)ConfigManager.Instance.BaseConfig["game_control"]["value"]["halfscreen_interval"]  ;
            }
            return 0f;
        }
    }

    /// <summary>
    /// 小米盒子进入延时
    /// </summary>
    public int enter_xiaomi_delay
    {
        get
        {
            // An int read from "game_control". It is 0 when the group, its "value" or this field
            // is absent.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["game_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["game_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["game_control"]["value"]["enter_xiaomi_delay"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["game_control"]["value"]["enter_xiaomi_delay"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 半屏资源配置-游戏开始
    /// </summary>
    public int halfscreen_gameover_start_level
    {
        get
        {
            // The field name "gameover_start_level" is the same one GameoverStartLevel reads, but
            // it is looked up inside "halfscreen_control", so the two values stay distinct.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["halfscreen_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["gameover_start_level"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["gameover_start_level"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 半屏资源配置-间隔
    /// </summary>
    public int halfscreen_gameover_interval
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["halfscreen_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["gameover_interval"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["gameover_interval"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 半屏首次显示时间点
    /// </summary>
    public int halfscreen_first_show
    {
        get
        {
            // The key is "first_show" with no halfscreen prefix; only the "halfscreen_control"
            // group ties it to this setting.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["halfscreen_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["first_show"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["first_show"]  ;
            }
            return 0;
        }
    }
    
    
    /// <summary>
    /// 半屏广告游戏结束延迟关闭
    /// </summary>
    public float halfscreen_gameover_delayed
    {
        get
        {
            // Read as a float, so fractional delays such as 0.5 are kept, unlike the int delay
            // readers.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["halfscreen_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["gameover_delayed"] != null)
            {
                return (float)ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["gameover_delayed"]  ;
            }
            return 0f;
        }
    }
    
    
    /// <summary>
    /// 半屏广告多出口入口关闭延时
    /// </summary>
    public float halfscreen_backhome_delayed
    {
        get
        {
            // Reads "backhome_delayed" from "halfscreen_control". It is 0f when any level of the
            // path is absent.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["halfscreen_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["backhome_delayed"] != null)
            {
                return (float)ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["backhome_delayed"]  ;
            }
            return 0f;
        }
    }
    
    /// <summary>
    /// 半屏广告多出口入口显示间隔
    /// </summary>
    public float halfscreen_backhome_interval
    {
        get
        {
            // The field name "backhome_interval" also appears under "daoliang_control", where
            // backhome_interval reads it as an int. This one is a float from "halfscreen_control",
            // and the two do not share a value.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["halfscreen_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["backhome_interval"] != null)
            {
                return (float)ConfigManager.Instance.BaseConfig["halfscreen_control"]["value"]["backhome_interval"]  ;
            }
            return 0f;
        }
    }
    
    /// <summary>
    /// 游戏页击中前线引导是否展示
    /// </summary>
    public int gamepage_click_show
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gamepage_click_show"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gamepage_click_show"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 游戏页击中前线引导点击次数
    /// </summary>
    public int gamepage_click_times
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gamepage_click_times"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gamepage_click_times"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 游戏页击中前线引导点击间隔
    /// </summary>
    public int gamepage_click_interval
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["original_ad_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gamepage_click_interval"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["original_ad_control"]["value"]["gamepage_click_interval"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 调量按钮显示
    /// </summary>
        public int homepage_button_show
    {
        get
        {
            // This is the first of the "daoliang_control" readers. All four of them return int and
            // default to 0.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["daoliang_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["daoliang_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["daoliang_control"]["value"]["homepage_button_show"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["daoliang_control"]["value"]["homepage_button_show"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 加载开始计数
    /// </summary>
    public int loading_start_times
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["daoliang_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["daoliang_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["daoliang_control"]["value"]["loading_start_times"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["daoliang_control"]["value"]["loading_start_times"]  ;
            }
            return 0;
        }
    }
                
    /// <summary>
    /// 脱离多出口页面开始计数
    /// </summary>
    public int backhome_start
    {
        get
        {
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["daoliang_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["daoliang_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["daoliang_control"]["value"]["backhome_start"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["daoliang_control"]["value"]["backhome_start"]  ;
            }
            return 0;
        }
    }
    
    /// <summary>
    /// 关闭推荐界面开始IP冷却计数
    /// </summary>
    public int backhome_interval
    {
        get
        {
            // Reads "backhome_interval" from "daoliang_control" as an int. It is independent of
            // the float halfscreen_backhome_interval, which reads the same field name from another
            // group.
            if (ConfigManager.Instance.BaseConfig != null && ConfigManager.Instance.BaseConfig["daoliang_control"] != null
                                                          && ConfigManager.Instance.BaseConfig["daoliang_control"]["value"] != null
                                                          && ConfigManager.Instance.BaseConfig["daoliang_control"]["value"]["backhome_interval"] != null)
            {
                return (int)ConfigManager.Instance.BaseConfig["daoliang_control"]["value"]["backhome_interval"]  ;
            }
            return 0;
        }
    }
}
