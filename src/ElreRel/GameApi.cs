/*
 * Exposes each server endpoint as an async method. Each one serializes a RequestData object to
 * JSON, posts it through NetworkManager.Instance.Post to a fixed relative path and returns the
 * ResponseData. Every call except GetUserLogin adds the timestamp t and GameConfig.Instance.Token
 * and passes true as Post's third argument. Those calls therefore depend on a prior login having
 * stored the token. The Report* methods each build a StatEventParam with an action name and an ext
 * JObject and funnel it through ReportEvent.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ElreRel
{
    public class GameApi
    {
        /// <summary>
        /// Created on first read of Instance and then shared by every caller.
        /// </summary>
        private static GameApi _instance;

        public static GameApi Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameApi();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Relative endpoint paths handed to NetworkManager.Instance.Post. They are never changed
        /// after construction.
        /// </summary>
        private string _getUserLogin = "/api/auth/client/login";
        private string _getSession = "/api/auth/check_session/v2";
        private string _updateArchiveInfo = "/api/user/asset/update";
        private string _getArchiveInfo = "/api/user/asset";
        private string _getVideoId = "/api/video/request_video";
        private string _videoReportResult = "/api/effect/report_result";
        private string _getStatEvent = "/api/stat/event";
        private string _checkApkUpdate = "/api/update/check_apk_update";
        private string _verifyApkSign = "/api/client/verify";

        /// <summary>
        /// 当前时间戳
        /// </summary>
        int nowTimer()
        {
            // Whole seconds since the Unix epoch in UTC, truncated by the int cast. For example,
            // 90.7 seconds after the epoch gives 90.
            return (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
        }

        // 用户登录
        public async Task<ResponseData> GetUserLogin(string openId)
        {
            // Login carries no token or timestamp. It sends the open id plus the device
            // identifiers GameConfig gathered in Init, some of which may be empty strings.
            string data = JsonConvert.SerializeObject(new RequestData
            {
                openid = openId,
                imei = GameConfig.Instance.IMEI,
                idfa = GameConfig.Instance.IDFA,
                mac = GameConfig.Instance.MAC,
                android_id = GameConfig.Instance.AndroidID,
                ad_platforms = ClassifyConfManager.s_adPlatforms.ToArray(),
            });
            var response = await NetworkManager.Instance.Post(_getUserLogin, data);
            return response;
        }

        // 检查会话
        public async Task<ResponseData> CheckSession()
        {
            // The server's reply is read by InitSdk.GetLoginData for ttl and conf.
            string data = JsonConvert.SerializeObject(new RequestData
            {
                t = nowTimer(),
                token = GameConfig.Instance.Token,
                ad_platforms = ClassifyConfManager.s_adPlatforms.ToArray(),
            });
            var response = await NetworkManager.Instance.Post(_getSession, data, true);
            return response;
        }

        // 更新存档信息
        // Version: 版本不一致时有冲突
        // UseClientVersion: 强制使用客户端数据, 当设置为true时以客户端存档数据为准覆盖掉服务器存档
        public async Task<ResponseData> UpdateArchiveInfo(JObject archive, int version, bool useClientVersion)
        {
            // The whole archive JObject travels in ext alongside its version number.
            string data = JsonConvert.SerializeObject(new RequestData
            {
                t = nowTimer(),
                token = GameConfig.Instance.Token,
                ext = archive, // 客户端存档
                version = version, // 客户端存档的版本号
                use_client_version = useClientVersion, // 是否强制使用客户端存档数据, 存档无冲突的情况下会忽略该次修改
            });
            var response = await NetworkManager.Instance.Post(_updateArchiveInfo, data, true);
            return response;
        }


        // 获取存档
        public async Task<ResponseData> GetArchiveInfo()
        {
            string data = JsonConvert.SerializeObject(new RequestData
            {
                t = nowTimer(),
                token = GameConfig.Instance.Token,
            });
            var response = await NetworkManager.Instance.Post(_getArchiveInfo, data, true);
            return response;
        }

        // 请求视频广告播放ID
        // loc:视频ID
        public async Task<ResponseData> GetVideoId(string loc, string ad_id)
        {
            // Sends the placement loc and ad id together with the session token.
            string data = JsonConvert.SerializeObject(new RequestData
            {
                t = nowTimer(),
                token = GameConfig.Instance.Token,
                loc = loc,
                ad_id = ad_id,
            });
            var response = await NetworkManager.Instance.Post(_getVideoId, data, true);
            return response;
        }

        // 视频广告上报结果
        public async Task<ResponseData> VideoReportResult(string loc, string ad_platform, string ad_id, string ad_type,
            int result, float stay_time, float display_time, JObject ext = null)
        {
            // Unlike the other calls, the request is filled field by field, so ext can be left
            // unset when no extra data is given.
            RequestData requestData = new RequestData();
            requestData.t = nowTimer();
            requestData.token = GameConfig.Instance.Token;
            // A fresh GUID in "N" format (32 hex digits, no hyphens) gives each report its own
            // event id.
            requestData.eid = System.Guid.NewGuid().ToString("N");
            requestData.ad_platform = ad_platform;
            requestData.ad_id = ad_id;
            requestData.ad_type = ad_type;
            requestData.loc = loc;
            requestData.result = result;
            requestData.stay_time = stay_time;
            requestData.display_time = display_time;
            if (ext != null)
            {
                requestData.ext = ext;
            }

            string data = JsonConvert.SerializeObject(requestData);
            // Logs every reported field before posting, so the log shows what was sent even if the
            // request fails.
            Debug.Log("检查上报原生应用广告效果请求参数： eid:" + requestData.eid +
                      "  ad_platform:" + requestData.ad_platform + " ad_id:" + requestData.ad_id + " ad_type:" +
                      requestData.ad_type + " loc:" + requestData.loc +
                      " result:" + requestData.result + " stay_time:" + requestData.stay_time + " display_time:" +
                      requestData.display_time +
                      " ext:" + requestData.ext);
            var response = await NetworkManager.Instance.Post(_videoReportResult, data, true);
            return response;
        }

        // 上报用户行为事件
        private async Task<ResponseData> ReportEvent(StatEventParam data)
        {
            // Wraps a single event in a one-element data array under the fixed event id
            // USER_ACTION.
            RequestData requestData = new RequestData();


            requestData.t = nowTimer();
            requestData.token = GameConfig.Instance.Token;
            requestData.event_id = "USER_ACTION";
            StatEventParam[] datas = new StatEventParam[]
            {
                data
            };
            requestData.data = datas;
            string postData = JsonConvert.SerializeObject(requestData);
            var response = await NetworkManager.Instance.Post(_getStatEvent, postData, true);
            return response;
        }

        // 上报引导开始
        public Task<ResponseData> ReportUserGuide(int guide_id)
        {
            // Records the guide id under ext and returns ReportEvent's task directly rather than
            // awaiting it; the other Report* methods below do the same.
            StatEventParam data = default(StatEventParam);
            data.timestamp = nowTimer();
            data.action = "new_user_guide";
            JObject obj = new JObject();
            obj.Add("guide_id", guide_id);
            data.ext = obj;
            return ReportEvent(data);
        }

        // 上报引导跳过
        public Task<ResponseData> ReportSkipGuide(int guide_id)
        {
            StatEventParam data = default(StatEventParam);
            data.timestamp = nowTimer();
            data.action = "skip_guide";
            JObject obj = new JObject();
            obj.Add("guide_id", guide_id);
            data.ext = obj;
            return ReportEvent(data);
        }

        // 上报关卡开始
        public Task<ResponseData> ReportEnterStage(int stage)
        {
            // Sends only the stage number in ext.
            StatEventParam data = default(StatEventParam);
            data.timestamp = nowTimer();
            data.action = "enter_stage";
            JObject obj = new JObject();
            obj.Add("stage", stage);
            data.ext = obj;
            return ReportEvent(data);
        }

        // 上报关卡结束
        public Task<ResponseData> ReportEndStage(int stage, int status, int continue_times, int operate_times,
            int cost_time)
        {
            // Some parameters go out under shorter keys: operate_times becomes op_times and
            // cost_time becomes cost_t.
            StatEventParam data = default(StatEventParam);
            data.timestamp = nowTimer();
            data.action = "end_stage";
            JObject obj = new JObject();
            obj.Add("stage", stage);
            obj.Add("status", status);
            obj.Add("continue_times", continue_times);
            obj.Add("op_times", operate_times);
            obj.Add("cost_t", cost_time);
            data.ext = obj;
            return ReportEvent(data);
        }

        // 检查app是否需要更新
        public async Task<ResponseData> CheckApkUpdate()
        {
            // Sends the Android version code and channel read in GameConfig.Init. The version code
            // is 0 when the package lookup failed.
            string data = JsonConvert.SerializeObject(new RequestData
            {
                t = nowTimer(),
                token = GameConfig.Instance.Token,
                version_code = GameConfig.Instance.AndroidVersionCode,
                chn = GameConfig.Instance.Chn,
            });
            var response = await NetworkManager.Instance.Post(_checkApkUpdate, data, true);
            return response;
        }

        public async Task<ResponseData> VerifyApkSign(string keystore_sha1)
        {
            // Sends the caller-supplied keystore SHA-1 string with the session token.
            string data = JsonConvert.SerializeObject(new RequestData
            {
                t = nowTimer(),
                token = GameConfig.Instance.Token,
                keystore_sha1 = keystore_sha1
            });
            var response = await NetworkManager.Instance.Post(_verifyApkSign, data, true);
            return response;
        }
    }
}
