/*
 * Holds the game configuration sent by the server and answers lookups by ad location (loc).
 * InitConf must run first: it parses one JSON string into per-loc share, game-value and loc
 * tables, and into per-platform tables of ad, banner, feed and interstitial settings keyed by loc.
 * When no platform is given, the Get*Config methods call GetRandomPlatform, which draws a platform
 * using the integer weights in the loc's ad_platforms entry. Before InitConf runs, the tables are
 * empty objects and every lookup returns null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace ElreRel
{
    public class ClassifyConfManager
    {
        private static ClassifyConfManager _instance;
        public static ClassifyConfManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ClassifyConfManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 服务器下发配置
        /// </summary>
        private JObject _shareConf = new JObject();
        private JObject _gameValue = new JObject();
        private JObject _adConfig = new JObject();
        /// <summary>
        /// Maps each loc to its loc_conf entry. That entry's ad_platforms object holds the integer
        /// weights used by GetRandomPlatform.
        /// </summary>
        private JObject _locConf = new JObject();
        /// <summary>
        /// This table and the two below it have two levels: platform key, then loc, then that loc's
        /// settings object.
        /// </summary>
        private JObject _bannerConf = new JObject();
        private JObject _feedAdConf = new JObject();
        private JObject _splashConf = new JObject();
        /// <summary>
        /// Platform keys in priority order. This order decides which platform sections InitConf
        /// reads, the cumulative ranges of the weighted draw, and the fallback platform when the
        /// draw picks nothing.
        /// </summary>
        public static List<string> s_adPlatforms = new List<string> { "tt_csj", "gdt" };
        /// <summary>
        /// Loc names in loc_conf order. A loc repeated in that array appears more than once here,
        /// and the field stays null until InitConf sees a non-empty loc_conf.
        /// </summary>
        private string[] _locArr;
        /// <summary>
        /// Starts at 1 until InitConf overwrites it with audit_status. The log in InitConf treats 1
        /// as under review and 0 as not under review.
        /// </summary>
        private int _auditStatus = 1;
        public ClassifyConfManager()
        {
        }

        public int AuditStatus 
        {
             get{
                return _auditStatus;
            }
        }

        public string[] LocArr
        {
            get { return _locArr; }
        } 

        // 游戏参数配置
        public JObject GameValue
        {
            get { return _gameValue; }
        } 

        // 毛玻璃banner
        public JObject Banner
        {
            get { return _bannerConf; }
        }

        // 信息流广告
        public JObject Feed
        {
            get { return _feedAdConf; }
        }
        public JObject Splash
        {
            get { return _splashConf; }
        }

        /// <summary>
        /// Returns the whole loc_conf entry for loc. It returns null when loc is empty, when
        /// loc_conf was empty on the last InitConf, or when the loc was never listed.
        /// </summary>
        public JObject GetLocConfig(string loc)
        {
            if (string.IsNullOrEmpty(loc))
            {
                return null;
            }
            if (_locConf == null)
            {
                return null;
            }
            if (_locConf[loc] == null)
            {
                return null;
            }
            return _locConf[loc].ToObject<JObject>();

        }
        /// <summary>
        /// Looks up _adConfig[platform][loc]. The platform is resolved before loc is checked, so an
        /// empty loc still runs GetRandomPlatform and logs its missing-config error. A null
        /// platform or any missing level returns null.
        /// </summary>
        public JObject GetADConfig(string loc , string platform = null)
        {
            string platfromResult = string.IsNullOrEmpty(platform) ?  GetRandomPlatform(loc) : platform;
            Debug.Log("GetADConfig loc: " + loc + platfromResult );
            if (string.IsNullOrEmpty(loc))
            {
                return null;
            }
            if (_adConfig == null || platfromResult == null)
            {
                return null;
            }
            if (_adConfig[platfromResult] == null)
            {
                return null;
            }
            if (_adConfig[platfromResult][loc] == null)
            {
                return null;
            }

            return _adConfig[platfromResult][loc].ToObject<JObject>();
        }
        /// <summary>
        /// Same lookup as GetADConfig, but against the platform_banner_conf tables.
        /// </summary>
        public JObject GetBannerConfig(string loc, string platform = null) 
        {
            string platfromResult = string.IsNullOrEmpty(platform) ?  GetRandomPlatform(loc) : platform;
            if (string.IsNullOrEmpty(loc))
            {
                return null;
            }
            if (_bannerConf == null || platfromResult == null)
            {
                return null;
            }
            if (_bannerConf[platfromResult] == null)
            {
                return null;
            }
            if (_bannerConf[platfromResult][loc] == null)
            {
                return null;
            }
            return _bannerConf[platfromResult][loc].ToObject<JObject>();
        }

        /// <summary>
        /// Same lookup as GetADConfig, but against the platform_feed_ad_conf tables.
        /// </summary>
        public JObject GetFeedConfig(string loc, string platform = null)
        {
            string platfromResult = string.IsNullOrEmpty(platform) ?  GetRandomPlatform(loc) : platform;
            if (string.IsNullOrEmpty(loc))
            {
                return null;
            }
            if (_feedAdConf == null || platfromResult == null)
            {
                return null;
            }
            if (_feedAdConf[platfromResult] == null)
            {
                return null;
            }
            if (_feedAdConf[platfromResult][loc] == null)
            {
                return null;
            }
            return _feedAdConf[platfromResult][loc].ToObject<JObject>();
        }

        /// <summary>
        /// Same lookup as GetADConfig, but against _splashConf, which InitConf fills from
        /// platform_interstitial_ad_conf.
        /// </summary>
        public JObject GetSplashConfig(string loc, string platform = null)
        {
            string platfromResult = string.IsNullOrEmpty(platform) ?  GetRandomPlatform(loc) : platform;
            if (string.IsNullOrEmpty(loc))
            {
                return null;
            }
            if (_splashConf == null || platfromResult == null)
            {
                return null;
            }
            if (_splashConf[platfromResult] == null)
            {
                return null;
            }
            if (_splashConf[platfromResult][loc] == null)
            {
                return null;
            }
            return _splashConf[platfromResult][loc].ToObject<JObject>();
        }

        /// <summary>
        /// 根据 <param name="loc"/> 的权重随机获取出平台名称
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        public string GetRandomPlatform(string loc)
        {
            // Without a loc entry there are no weights, so no platform is chosen and null is
            // returned.
            JObject locConfig = GetLocConfig(loc);
            if (locConfig == null)
            {
                Debug.LogError("没有Loc配置");
                return null;
            }

            // A loc with no ad_platforms only logs here, then falls through to the fallback loop,
            // which returns the first platform.
            if (locConfig["ad_platforms"] == null)
            {
                Debug.LogError("没有广告平台权重信息");
            }
            else
            {
                //权重数据
                JObject platformRatio = (JObject)locConfig["ad_platforms"];
                if (platformRatio == null)
                {
                    Debug.LogError("没有广告平台权重信息");
                    return null;
                }

                // Only platforms listed in s_adPlatforms count toward the total; any other keys in
                // ad_platforms are ignored.
                int weights = 0;//权重总数
                foreach (string s in s_adPlatforms)
                {
                    if (platformRatio[s] != null)
                    {
                        weights += (int)platformRatio[s];
                    }
                }
                // Unity's integer Range excludes its upper bound, so val lies in 1..weights. For
                // example, tt_csj 3 and gdt 1 give weights 4: a val of 1 to 3 picks tt_csj, and a
                // val of 4 drops to 1 after subtracting 3 and picks gdt.
                int val = Random.Range(1, weights + 1);//随机值
                foreach (string s in s_adPlatforms)
                {
                    // Walks the platforms in the same order as the sum, subtracting each weight
                    // until val falls inside one platform's range.
                    if (platformRatio[s] != null)
                    {
                        if ((int)platformRatio[s] >= val)
                        {
                            return s;
                        }
                        else
                        {
                            val -= (int)platformRatio[s];
                        }
                    }
                }
            }

            //循环结束代表出错。
            foreach (string s in s_adPlatforms)
            {
                // Reached when the draw picks nothing, for example when every listed weight is 0
                // or ad_platforms is absent. It returns the first entry of s_adPlatforms.
                Debug.Log("平台权重错误，按顺序加载一个平台的广告");
                return s;
            }

            // Reached only when s_adPlatforms is empty.
            return null;
        }
        /// <summary>
        /// The casts and indexers expect share_conf, game_conf and loc_conf arrays plus the four
        /// platform_* objects to be present. On repeated calls, share, game and loc entries merge
        /// into the existing tables. Each platform's loc map, by contrast, is rebuilt and replaces
        /// the old one.
        /// </summary>
        public void InitConf(string gameConfStr)
        {
            JObject gameConf = JObject.Parse(gameConfStr);
            Debug.Log("InitConf gameConf:" + gameConf);
            /// 分享配置
            JArray shareConf = (JArray)gameConf["share_conf"];
            // An empty array sets the table to null rather than emptying it, so later lookups find
            // no configuration at all.
            if (shareConf.Count > 0)
            {
                for (int i = 0; i < shareConf.Count; i++)
                {
                    if (_shareConf[(string)shareConf[i]["loc"]] == null)
                    {
                        _shareConf.Add((string)shareConf[i]["loc"], shareConf[i]);
                    }
                    else
                    {
                        _shareConf[(string)shareConf[i]["loc"]] = shareConf[i];
                    }
                }
            }
            else
            {
                _shareConf = null;
            }
            // 游戏参数配置
            JArray gameConfs = (JArray)gameConf["game_conf"];
            Debug.Log("InitConf " + gameConfs);
            if (gameConfs.Count > 0)
            {
                for (int i = 0; i < gameConfs.Count; i++)
                {
                    // Game values are keyed by each entry's key field and store the whole entry,
                    // not just a value. When a key repeats, the last entry is kept.
                    if (_gameValue[(string)gameConfs[i]["key"]] == null)
                    {
                        _gameValue.Add((string)gameConfs[i]["key"], gameConfs[i]);
                    }
                    else
                    {
                        _gameValue[(string)gameConfs[i]["key"]] = gameConfs[i];
                    }
                }
            }
            else
            {
                _gameValue = null;
            }
            // 对其
            JArray locConf = (JArray)gameConf["loc_conf"];
            if (locConf.Count > 0)
            {
                // The array is sized to the input length, so every index is filled even when a loc
                // repeats.
                _locArr = new string[locConf.Count];
                for (int i = 0; i < locConf.Count; i++)
                {
                    if (_locConf[(string)locConf[i]["loc"]] == null)
                    {
                        _locConf.Add((string)locConf[i]["loc"], locConf[i]);
                    }
                    else
                    {
                        _locConf[(string)locConf[i]["loc"]] = locConf[i];
                    }

                    _locArr[i] = locConf[i]["loc"].ToString();
                }
            }
            else
            {
                _locConf = null;
            }
            /// 广告对其
            foreach (string item in s_adPlatforms)
            {
                // A platform missing from this section is skipped and keeps whatever map an
                // earlier call stored.
                if (gameConf["platform_ad_conf"][item] == null)
                {
                    continue;
                }

                JArray adConf = (JArray)gameConf["platform_ad_conf"][item];

                // An empty array for a platform also leaves its earlier map in place, unlike the
                // empty loc_conf case above.
                if (adConf.Count > 0)
                {
                    JObject locConfs = new JObject();
                    for (int i = 0; i < adConf.Count; i++)
                    {
                        // Within one platform, the last entry for a given loc wins.
                        if (locConfs[(string)adConf[i]["loc"]] == null)
                        {
                            locConfs.Add((string)adConf[i]["loc"], adConf[i]);
                        }
                        else
                        {
                            locConfs[(string)adConf[i]["loc"]] = adConf[i];
                        }
                    }
                    // The newly built loc map replaces the platform's whole previous map, so locs
                    // absent from this call are dropped for that platform.
                    if (_adConfig[item] == null)
                    {
                        _adConfig.Add(item, locConfs);
                    }
                    else
                    {
                        _adConfig[item] = locConfs;
                    }
                }
            }
            // Banner settings are built the same way as the ad section: per platform, then per
            // loc.
            foreach (string item in s_adPlatforms)
            {
                if (gameConf["platform_banner_conf"][item] == null)
                {
                    continue;
                }
                JArray bannerConf = (JArray)gameConf["platform_banner_conf"][item];
                if (bannerConf.Count > 0)
                {
                    JObject locConfs = new JObject();
                    for (int i = 0; i < bannerConf.Count; i++)
                    {
                        if (locConfs[(string)bannerConf[i]["loc"]] == null)
                        {
                            locConfs.Add((string)bannerConf[i]["loc"], bannerConf[i]);
                        }
                        else
                        {
                            locConfs[(string)bannerConf[i]["loc"]] = bannerConf[i];
                        }
                    }
                    if (_bannerConf[item] == null)
                    {
                        _bannerConf.Add(item, locConfs);
                    }
                    else
                    {
                        _bannerConf[item] = locConfs;
                    }
                }

            }
            // Feed ad settings are built the same way into _feedAdConf.
            foreach (string item in s_adPlatforms)
            {
                if (gameConf["platform_feed_ad_conf"][item] == null)
                {
                    continue;
                }

                JArray bannerConf = (JArray)gameConf["platform_feed_ad_conf"][item];
                if (bannerConf.Count > 0)
                {
                    JObject locConfs = new JObject();
                    for (int i = 0; i < bannerConf.Count; i++)
                    {
                        if (locConfs[(string)bannerConf[i]["loc"]] == null)
                        {
                            locConfs.Add((string)bannerConf[i]["loc"], bannerConf[i]);
                        }
                        else
                        {
                            locConfs[(string)bannerConf[i]["loc"]] = bannerConf[i];
                        }
                    }
                    if (_feedAdConf[item] == null)
                    {
                        _feedAdConf.Add(item, locConfs);
                    }
                    else
                    {
                        _feedAdConf[item] = locConfs;
                    }
                }

            }
            // Interstitial settings are stored in _splashConf, so Splash and GetSplashConfig serve
            // them.
            foreach (string item in s_adPlatforms)
            {
                if (gameConf["platform_interstitial_ad_conf"][item] == null)
                {
                    continue;
                }

                JArray bannerConf = (JArray)gameConf["platform_interstitial_ad_conf"][item];
                if (bannerConf.Count > 0)
                {
                    JObject locConfs = new JObject();
                    for (int i = 0; i < bannerConf.Count; i++)
                    {
                        if (locConfs[(string)bannerConf[i]["loc"]] == null)
                        {
                            locConfs.Add((string)bannerConf[i]["loc"], bannerConf[i]);
                        }
                        else
                        {
                            locConfs[(string)bannerConf[i]["loc"]] = bannerConf[i];
                        }
                    }
                    if (_splashConf[item] == null)
                    {
                        _splashConf.Add(item, locConfs);
                    }
                    else
                    {
                        _splashConf[item] = locConfs;
                    }
                }
            }

            _auditStatus = gameConf.Value<int>("audit_status");

            Debug.Log("审核状态(1:审核，0：非审核)=>gameConf.audit_status==" + gameConf.Value<int>("audit_status"));
        }
    }
}
