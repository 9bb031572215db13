/*
 * Plain data holders for two kinds of ad: a full-screen video ad with an ad ID and location, and a
 * reward video ad that also takes a reward name and amount when it is built.
 */
namespace ElreRel.Unity {
    /// <summary>
    /// 视频广告
    /// </summary>
    public class FullScreenVideoAd {
        private string _loc;
        public string loc {
            get => _loc;
            set => _loc = value;
        }

        private string _adID;
        public string adID {
            get => _adID;
            set => _adID = value;
        }

        public FullScreenVideoAd(string adID, string loc) {
            _loc = loc;
            _adID = adID;
        }
    }

    /// <summary>
    /// 激励视频广告
    /// </summary>
    public class RewardVideoAd {
        private string _loc;
        public string loc {
            get => _loc;
            set => _loc = value;
        }

        public RewardVideoAd(string adID, string loc, string rewardName, int rewardAmount) {
            _loc = loc;
            _adID = adID;
            _rewardName = rewardName;
            _rewardAmount = rewardAmount;
        }

        private int _rewardAmount;

        private string _rewardName;

        private string _adID;
        /// <summary>
        /// Unlike FullScreenVideoAd, the ad ID here is read-only, so after construction only loc
        /// can change.
        /// </summary>
        public string adID => _adID;
    }
}
