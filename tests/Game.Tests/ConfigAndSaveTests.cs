/*
 * Loads a server config that sets blood's cost to 7. It then checks three things: the cost reaches
 * GameConst.autoRecoveryHPTimer, level_full_ad (absent from the config) reads as null, and
 * VideoIconState is true.
 */
using ElreRel;
using Xunit;

namespace Game.Tests
{
    public class ConfigAndSaveTests : TestBase
    {
        /// <summary>
        /// Every platform section is an empty object; only generic_banner and blood carry values.
        /// </summary>
        const string Conf = "{\"audit_status\":0,\"share_conf\":[],\"loc_conf\":[{\"loc\":\"generic_banner\",\"ad_platforms\":{\"tt_csj\":100}}]," +
            "\"platform_ad_conf\":{},\"platform_banner_conf\":{},\"platform_feed_ad_conf\":{},\"platform_interstitial_ad_conf\":{}," +
            "\"game_conf\":[{\"key\":\"blood\",\"value\":{\"cost\":7}}]}";

        [Fact]
        public void ServerConfReachesGameConstWithFallbackForMissingKeys()
        {
            ClassifyConfManager.Instance.InitConf(Conf);
            ConfigManager.Instance.InitGARRIVANConfig();

            Assert.Equal(7, GameConst.Instance.autoRecoveryHPTimer);
            Assert.Null(ConfigManager.Instance.BaseConfig["level_full_ad"]);
            Assert.True(GameConst.Instance.VideoIconState);
        }
    }
}
