/*
 * Decides how to get login data. A stored session is reused when both Session and Token are set
 * and the server's session check reports a positive ttl. Otherwise the code logs in again. Both
 * successful paths pass the server's conf string to ClassifyConfManager.Instance.InitConf.
 * Exceptions are logged and turned into a ResponseData with Code 1.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ElreRel
{
    public class InitSdk
    {
        private static InitSdk _instance;

        public static InitSdk Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InitSdk();
                }

                return _instance;
            }
        }

        string _gameConfigStr;

        // 获取用户登录数据
        public async Task<ResponseData> GetLoginData()
        {
            string sessionStr = GameConfig.Instance.Session;
            if (string.IsNullOrEmpty(sessionStr) || string.IsNullOrEmpty(GameConfig.Instance.Token))
            {
                var loginResponse = await Login();
                return loginResponse;
            }

            // This must run before CheckSession so that the DES key and IV are rebuilt from the
            // stored session.
            GameConfig.Instance.setHttpSession(sessionStr);
            try
            {
                var checkResponse = await GameApi.Instance.CheckSession();
                if (checkResponse.Data == null)
                {
                    var loginResponse = await Login();
                    return loginResponse;
                }

                // A missing ttl makes the cast throw, which is caught as Code 1. A ttl of 0 or
                // less, for example 0, falls through to a fresh Login.
                int ttl = (int)checkResponse.Data["ttl"];
                if (ttl > 0)
                {
                    _gameConfigStr = checkResponse.Data["conf"].ToString();
                    ClassifyConfManager.Instance.InitConf(_gameConfigStr);

                    return checkResponse;
                }
                else
                {
                    var userResponse = await Login();
                    return userResponse;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return new ResponseData() { Code = 1 };
            }
        }

        private async Task<ResponseData> Login()
        {
            try
            {
                // The device's unique identifier is sent as the open id.
                ResponseData loginResponse = await GameApi.Instance.GetUserLogin(GameConfig.Instance.DeviceID);
                if (loginResponse.Data == null)
                {
                    // Without Data, the response is returned unchanged and no token or session is
                    // stored.
                    Debug.LogError("登录无数据");
                    return loginResponse;
                }
                string session = loginResponse.Data["session"].ToString();
                // The session has to be applied before DecryptObject, because it reads DesrgbKey
                // and DesrgbIV from GameConfig.
                GameConfig.Instance.setHttpSession(session);
                string _data = loginResponse.Data["encrypted_data"]["data"].ToString();
                string _code = loginResponse.Data["encrypted_data"]["code"].ToString();
                JObject tmpData = Crypto.DecryptObject(_code, _data, GameConfig.Instance.DesrgbKey,
                    GameConfig.Instance.DesrgbIV);
                GameConfig.Instance.Token = tmpData["token"].ToString();
                GameConfig.Instance.Session = session;
                // Callers receive the decrypted object in place of the server's encrypted payload.
                loginResponse.Data = tmpData;

                _gameConfigStr = tmpData["conf"].ToString();
                ClassifyConfManager.Instance.InitConf(_gameConfigStr);

                return loginResponse;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return new ResponseData() { Code = 1 };
            }
        }
    }
}
