/*
 * Logs in to the game server with the device id, then reports ad events with the token the login
 * returned. Each request wraps a protobuf message in C2S_Cmd_Http, posts its bytes raw and parses
 * an S2C_Cmd_Http reply. Token stays empty until a login succeeds. Ads sends nothing without it
 * and starts a login instead, so that ad event is dropped. A failed ad request or a non-Ok reply
 * clears Token, and a non-Ok reply also starts a new login.
 */
using Google.Protobuf;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace meldario
{
    public class NetworkController : MonoBehaviour
    {
        /// <summary>The game's server; the host points it at the machine that serves it.</summary>
        public string url = "http://203.0.113.10:7770/casualgame";
        const string packageName = "com.Ellato.two";
        const string channel = "chuanshanjia";

        public string Token = "";
        // Start is called before the first frame update
        void Start()
        {
            Login();
        }

        //登入
        public void Login()
        {
            // The device's unique identifier serves as the account name, and the platform is
            // always sent as Android.
            StartCoroutine(Login_PostRequest(SystemInfo.deviceUniqueIdentifier, PlatformType.Android));
        }

        private IEnumerator Login_PostRequest(string name, PlatformType type)
        {
            using (UnityWebRequest webRequest = new UnityWebRequest(url, "POST"))
            {
                Debug.LogError("send_login");
                C2S_Login login = new C2S_Login();
                login.Account = name;
                login.Password = "";
                login.PlatformType = type;
                C2S_Cmd_Http http = new C2S_Cmd_Http();
                http.Type = RequestType.Login;
                http.Data = login.ToByteString();
                byte[] bytes = http.ToByteArray();
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                // Yielding the send suspends the coroutine until a response or an error arrives.
                yield return webRequest.SendWebRequest();
                Debug.LogError("收到回包");
                // On an HTTP or network error Token keeps its previous value.
                if (webRequest.isHttpError || webRequest.isNetworkError)
                {
                    Debug.LogError("回包报错");
                    Debug.LogError(webRequest.error + "\n" + webRequest.downloadHandler.text);
                }
                else
                {

                    S2C_Cmd_Http res = S2C_Cmd_Http.Parser.ParseFrom(webRequest.downloadHandler.data);
                    Debug.LogError("s2C_Cmd_Http:" + res.Cmd);
                    // The inner login message is parsed before the result code is checked; the
                    // token is taken only when Cmd is Ok.
                    S2C_Login data = S2C_Login.Parser.ParseFrom(res.Data);
                    if (res.Cmd != ResultCode.Ok)
                    {
                        Token = "";
                    }else
                    {
                        Token = data.Token;
                    }
                }
            }
        }

        public void Ads(AD_TYPE stateType, uint type,uint time, uint interval)
        {
            // Empty means no login has succeeded yet or a later request cleared the token.
            if (Token == "")
            {
                Login();
                return;
            }
            StartCoroutine(AdsIenum(stateType, type,time, interval));
        }

        private IEnumerator AdsIenum(AD_TYPE stateType,uint type,uint time, uint interval)
        {
            using (UnityWebRequest webRequest = new UnityWebRequest(url, "POST"))
            {
                Debug.LogError("send_ads");
                C2S_AD data = new C2S_AD();
                data.Channel = channel;
                data.StateType = stateType;
                data.Type = type;
                data.Time = time;
                data.Interval = interval;
                C2S_Cmd_Http http = new C2S_Cmd_Http();
                // The token travels in the outer wrapper, not in the ad message.
                http.Token = Token;
                http.Type = RequestType.AdState;
                http.Data = data.ToByteString();
                byte[] bytes = http.ToByteArray();
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                yield return webRequest.SendWebRequest();
                Debug.LogError("收到回包");
                if (webRequest.isHttpError || webRequest.isNetworkError)
                {
                    // A transport error also drops the token, so the next Ads call logs in again
                    // instead of sending.
                    Token = "";
                    Debug.LogError("回包报错");
                    Debug.LogError(webRequest.error + "\n" + webRequest.downloadHandler.text);
                }
                else
                {
                    S2C_Cmd_Http res = S2C_Cmd_Http.Parser.ParseFrom(webRequest.downloadHandler.data);
                    if (res.Cmd != ResultCode.Ok)
                    {
                        // A non-Ok result drops the token and logs in again at once; this ad event
                        // is not sent again.
                        Token = "";
                        Login();
                    }
                    Debug.LogError("s2C_Cmd_Http:" + res.Cmd);
                }
            }
        }
    }
}
