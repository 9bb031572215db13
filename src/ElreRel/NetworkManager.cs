/*
 * Sends HTTP GET and POST requests with a fixed set of device, app and channel headers, and turns
 * each response into a ResponseData holding a code, a message and JSON data. Get and Post first
 * resolve relative paths against GameConfig.Instance.Host, then build the request with
 * CreateGetHttpResponse or CreatePostHttpResponse, then pass the response to ReadResponse.
 * ReadResponse normalises every body into an envelope with c, m and d fields, where d is JSON text
 * that Get and Post parse again into Data. When isCrypto is set, POST bodies are encrypted and
 * responses decrypted through Crypto, using the key and IV from GameConfig.
 */
using System;
using System.Net;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace ElreRel
{
    /// <summary>
    /// HTTP请求类
    /// </summary>
    public class NetworkManager
    {
        /// <summary>
        /// 默认HTTP TIMEOUT超时时间
        /// </summary>
        public const int DEFAULT_HTTP_TIMEOUT = 10000;

        private static NetworkManager _instance;
        public static NetworkManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NetworkManager();
                }
                return _instance;
            }
        }

        /**
		 * 创建HttpWebResponse对象
		 */
        public Task<WebResponse> CreateGetHttpResponse(string url, int timeout, int range, bool isCrypto)
        {
            // An empty URL, or one that does not produce an HttpWebRequest, returns null instead
            // of a task.
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            if (request == null)
            {
                return null;
            }
            request.Method = "GET";

            // 请求头添加
            request.Headers.Add("platform", GameConfig.Instance.Platfrom);
            // GET headers read device values directly from Unity (systemLanguage, dpi,
            // operatingSystem, internetReachability, version). POST takes the same fields from
            // GameConfig instead.
            request.Headers.Add("model", GameConfig.Instance.DeviceModel);
            request.Headers.Add("brand", GameConfig.Instance.DeviceBrand);
            request.Headers.Add("language", Application.systemLanguage.ToString());
            request.Headers.Add("chn", GameConfig.Instance.Chn);
            request.Headers.Add("pixel-ratio", Screen.dpi.ToString());
            request.Headers.Add("screen-width", Screen.width.ToString());
            request.Headers.Add("screen-height", Screen.height.ToString());

            // The window size is reported as the screen size.
            request.Headers.Add("window-width", Screen.width.ToString());
            request.Headers.Add("window-height", Screen.height.ToString());
            request.Headers.Add("os-ver", SystemInfo.operatingSystem);
            request.Headers.Add("gsdk-ver", GameConfig.Instance.SdkVersion);
            request.Headers.Add("network", Application.internetReachability.ToString());
            request.Headers.Add("app-ver", Application.version);
            request.Headers.Add("debug", GameConfig.Instance.IsDebug.ToString());
            request.Headers.Add("app-env", GameConfig.Instance.GetPlatformString().ToLower());
            request.Headers.Add("channel-class", GameConfig.Instance.ChannelClass);
            request.Headers.Add("channel-entry", "");
            // The dk and dv headers carry the same key and IV that the encryption path uses.
            request.Headers.Add("dk", GameConfig.Instance.DesrgbKey);
            request.Headers.Add("dv", GameConfig.Instance.DesrgbIV);

            // The timeout is in milliseconds. A value of 0 means the 10000 ms default, a positive
            // value is used as given, and a negative value leaves the request's own default.
            if (timeout == 0)
            {
                timeout = DEFAULT_HTTP_TIMEOUT;
            }
            if (timeout > 0)
            {
                request.Timeout = timeout;
            }
            // A positive range asks for the body from that byte offset onward, using a Range
            // header.
            if (range > 0)
            {
                request.AddRange(range);
            }

            // The response task is returned without awaiting it, so its exceptions surface where
            // Get awaits it.
            return request.GetResponseAsync();
        }

        /**
         * 创建HttpWebResponse对象
        */
        public async Task<WebResponse> CreatePostHttpResponse(string url, string data, int timeout, bool isCrypto)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            GC.Collect();
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

            if (request == null)
            {
                return null;
            }
            request.Method = "POST";

            // 请求头添加
            request.Headers.Add("platform", GameConfig.Instance.Platfrom);
            request.Headers.Add("model", GameConfig.Instance.DeviceModel);
            request.Headers.Add("brand", GameConfig.Instance.DeviceBrand);
            request.Headers.Add("language", GameConfig.Instance.SystemLanguage);
            request.Headers.Add("chn", GameConfig.Instance.Chn);
            request.Headers.Add("pixel-ratio", GameConfig.Instance.Dpi);
            request.Headers.Add("screen-width", Screen.width.ToString());
            request.Headers.Add("screen-height", Screen.height.ToString());

            request.Headers.Add("window-width", Screen.width.ToString());
            request.Headers.Add("window-height", Screen.height.ToString());
            request.Headers.Add("os-ver", GameConfig.Instance.OperatingSystem);
            request.Headers.Add("gsdk-ver", GameConfig.Instance.SdkVersion);
            request.Headers.Add("network", GameConfig.Instance.Network);
            request.Headers.Add("app-ver", GameConfig.Instance.Version);
            request.Headers.Add("debug", GameConfig.Instance.IsDebug.ToString());
            request.Headers.Add("app-env", GameConfig.Instance.GetPlatformString().ToLower());
            request.Headers.Add("channel-class", GameConfig.Instance.ChannelClass);
            request.Headers.Add("channel-entry", "");
            request.Headers.Add("dk", GameConfig.Instance.DesrgbKey);
            request.Headers.Add("dv", GameConfig.Instance.DesrgbIV);
            Debug.Log("platform:" + GameConfig.Instance.Platfrom + "  model:" + GameConfig.Instance.DeviceModel + "  brand:" + GameConfig.Instance.DeviceBrand);
            if (timeout == 0)
            {
                timeout = DEFAULT_HTTP_TIMEOUT;
            }
            if (timeout > 0)
            {
                request.Timeout = timeout;
            }

            // A missing key or IV returns null, which Post turns into code 400001. Otherwise the
            // body is replaced by its encrypted form before it is written.
            if (isCrypto)
            {
                if (string.IsNullOrEmpty(GameConfig.Instance.DesrgbKey) || string.IsNullOrEmpty(GameConfig.Instance.DesrgbIV))
                {
                    return null;
                }
                data = Crypto.EncryptObject(data, GameConfig.Instance.DesrgbKey, GameConfig.Instance.DesrgbIV);
            }
            request.ContentType = "application/json";
            // The writer and stream are closed before the response is requested, so the whole body
            // is sent first.
            var requestStream = await request.GetRequestStreamAsync();
            StreamWriter streamWriter = new StreamWriter(requestStream);
            await streamWriter.WriteAsync(data);
            streamWriter.Close();
            requestStream.Close();

            return await request.GetResponseAsync();
        }

        public async Task<JObject> ReadResponse(HttpWebResponse response, bool isCrypto)
        {

            Stream receiveStream = response.GetResponseStream();
            StreamReader readStream = new StreamReader(receiveStream);
            string strResult = await readStream.ReadToEndAsync();

            readStream.Close();
            receiveStream.Close();
            JObject resultJob;
            // Any body containing a '{' is parsed as the JSON envelope itself.
            if (strResult.Contains("{"))
            {
                resultJob = (JObject)JsonConvert.DeserializeObject(strResult);
            }
            else
            {
                // Plain-text bodies get a made-up success envelope whose d is JSON text wrapping
                // the escaped body. For example, a body of OK becomes d {"data":"OK"} with c "0",
                // so Get or Post returns Data["data"] equal to OK.
                resultJob = new JObject();
                resultJob["d"] = "{\r\n        \"data\":" + JsonConvert.ToString(strResult) + "\r\n      }";
                resultJob["c"] = "0";
                resultJob["m"] = "success";
            }



            if (isCrypto)
            {
                // Without a key or IV, the body is discarded and an envelope with code 400002 and
                // a null d is returned, so callers still get a readable ResponseData.
                if (string.IsNullOrEmpty(GameConfig.Instance.DesrgbKey) || string.IsNullOrEmpty(GameConfig.Instance.DesrgbIV))
                {
                    resultJob = new JObject();
                    resultJob["d"] = null;
                    resultJob["c"] = "400002";
                    resultJob["m"] = "(Decrypt) DesrgbKey or DesrgbIV is IsNullOrEmpty,please check session";
                    return resultJob;
                }
                // The encrypted reply is read from its code and data fields. Crypto.DecryptObject
                // then builds the envelope that Get and Post read.
                string code = resultJob["code"].ToString();
                string data = resultJob["data"].ToString();
                resultJob = Crypto.DecryptObject(code, data, GameConfig.Instance.DesrgbKey, GameConfig.Instance.DesrgbIV);
            }

            return resultJob;
        }

        /// <summary>
        /// http get请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="timeout"></param>
        /// <param name="range"></param>
        /// <param name="isCrypto"></param>
        public async Task<ResponseData> Get(string url, int timeout = 0, int range = 0, bool isCrypto = false)
        {
            string formatUrl = formatURL(url);

            Debug.Log(formatUrl);
            // The WebResponse is cast to HttpWebResponse so ReadResponse can read it.
            var response = await CreateGetHttpResponse(formatUrl, timeout, range, isCrypto) as HttpWebResponse;
            JObject resultJob = await ReadResponse(response, isCrypto);


            ResponseData rData = new ResponseData();

            // The explicit int conversion accepts c as either a number or a numeric string, such
            // as the "0" set for plain-text bodies.
            rData.Code = (int)resultJob["c"];
            rData.Message = resultJob["m"].ToString();
            // A missing d leaves Data null but keeps the code and message.
            if (resultJob["d"] == null)
            {
                rData.Data = null;
                return rData;
            }

            // d holds JSON text rather than an object, so it is parsed a second time to produce
            // Data.
            JObject dataJSON = (JObject)JsonConvert.DeserializeObject(resultJob["d"].ToString());

            rData.Data = dataJSON;

            return rData;

        }

        /// <summary>
        /// http post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="isCrypto"></param>
        /// <param name="timeout"></param>
        public async Task<ResponseData> Post(string url, string data, bool isCrypto = false, int timeout = 0)
        {
            string formatUrl = formatURL(url);
            
            var response = await CreatePostHttpResponse(formatUrl, data, timeout, isCrypto) as HttpWebResponse;
            ResponseData rData = new ResponseData();
            // A null response, from an empty URL or a missing crypto key or IV, becomes code
            // 400001 with no data.
            if (response == null)
            {
                rData.Data = null;
                rData.Code = 400001;
                rData.Message = "HttpWebResponse example is null";
                return rData;
            }
            
            // From here on, Post reads the envelope the same way Get does.
            JObject resultJob = await ReadResponse(response, isCrypto);
            rData.Code = (int)resultJob["c"];
            rData.Message = resultJob["m"].ToString();
            if (resultJob["d"] == null)
            {
                rData.Data = null;
                return rData;
            }
            JObject dataJSON = (JObject)JsonConvert.DeserializeObject(resultJob["d"].ToString());
            rData.Data = dataJSON;
            return rData;


        }

        /// <summary>
        /// Paths starting with / are prefixed with GameConfig.Instance.Host, for example
        /// /user/login becomes Host + /user/login. Absolute URLs and the empty string pass through
        /// unchanged.
        /// </summary>
        string formatURL(string url)
        {
            if (url != "" && url.StartsWith("/"))
            {
                return GameConfig.Instance.Host + url;
            }
            return url;
        }
    }
}
