/*
 * Reports ad outcomes to the game server. ErrorFunc, FinishFunc and InterruptFunc all pass into
 * _adReport, which turns StartVideoTime into an elapsed view time, clears the timing fields and
 * awaits GameApi's result report. ErrorFunc always sends the fail code, while the other two pass
 * the caller's result through.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using static GARRIVAN.UnityWrapper;

namespace ElreRel
{
    public class AdModule
    {
        private static AdModule _instance;
        public static AdModule Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AdModule();
                }
                return _instance;
            }
        }
        /// <summary>
        /// These are the result codes sent to the server. Only fail is used by name here; the other
        /// results arrive from callers as plain ints.
        /// </summary>
        private enum _ad_result
        {
            success = 0,
            click = 1,
            interrupt = 100,
            fail = 1000,
        };
        private bool _click = false;
        private string _platform;
        private string _adCode;
        private string _noAdTips;
        private string _successTips;
        private string _failedTips;

        private List<string> fullScreenAdRetry = new List<string>();
        private List<string> rewardVideoRetry = new List<string>();

        /// <summary>
        /// StartVideoTime is the Unix time in seconds when a video started. A value of 0 means it
        /// is unset, and the reported duration is then 0.
        /// </summary>
        public long StartVideoTime;
        public long TotalAwayTime;
        public long AwayTime;


        public AdModule()
        {
        }
        public void InitListener()
        {
        }
        public void ShowSlpashAd(string loc)
        {
        }

		public void ErrorFunc(string loc,string ad_type,string adCode,string ad_platform,JObject ext=null)
        {
            _adReport(loc, adCode, ad_platform,ad_type, (int)_ad_result.fail, ext);
        }

		public void FinishFunc(string loc, string ad_type, string adCode,string ad_platform, int result,JObject ext = null)
		{
			_adReport(loc, adCode, ad_platform, ad_type, result, ext);
		}

 		public void InterruptFunc(string loc, string ad_type, string adCode,string ad_platform, int result,JObject ext = null)
		{
			_adReport (loc, adCode, ad_platform,ad_type, result, ext);
		}

        async void _adReport(string loc, string adCode, string ad_platform, string ad_type, int result,JObject ext)
        {
            // 上报接口 
            System.TimeSpan sinceEpoch = System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
            long timeStamp = System.Convert.ToInt64(sinceEpoch.TotalSeconds);
            // For example, a StartVideoTime of 1000 and a timeStamp of 1030 give an actionTime of
            // 30 seconds.
            long actionTime = StartVideoTime == 0 ? 0 : timeStamp - StartVideoTime;
            // Both timers are cleared before the await, so timing for the next video starts from
            // unset values even while this report is still in flight.
            TotalAwayTime = 0;
            StartVideoTime = 0;
            await GameApi.Instance.VideoReportResult(loc, ad_platform, adCode, ad_type, result, actionTime, actionTime, ext);
            
			_adCode = null;
        }
    }
}
