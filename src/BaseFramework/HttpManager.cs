/*
 * Runs HTTP requests as coroutines on a Manager component and reports results through callbacks.
 * HttpDownload, HttpGet and HttpPost take a cmd string that is handed back to the callback with
 * the response text or an error, and the last two can show a FairyGUI modal wait while a request
 * is pending. HttpRequest and its helpers use UnityWebRequest and report "1" or "0" with the body
 * or error. The static mgr field exposes the instance once Start has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using FairyGUI;
using System;
using System.IO;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace BaseFramework
{
    public class HttpManager : Manager
    {
        /// <summary>
        /// Set in Start; null until this component's Start has run.
        /// </summary>
        public static HttpManager mgr;
        private void Start()
        {
            mgr = this;
        }

        /// <summary>
        /// The cache file is named by the MD5 of the URL under Util.DataPath. When it exists, the
        /// callback gets a synthetic success JSON with the file path in this same call, and no
        /// request is made.
        /// </summary>
        public void HttpDownload(string url, string cmd, Action<string, string> callback, float timeout = 10)
        {
            string md5 = Util.md5(url);
            string diskPath = Util.DataPath + md5;
            if (File.Exists(diskPath))
            {
                string response = "{\"data\":{\"file\":\"" + diskPath + "\"},\"success\":true}";
                callback(cmd, response);
                return;
            }
            StartCoroutine(DoRequestDownload(url, diskPath, cmd, callback, timeout));
        }

        /// <summary>
        /// The callback fires only on HTTP 200; any other outcome calls nothing. With
        /// AppConst.isWeb set, nothing is written but the path is still reported, so the
        /// File.Exists check in HttpDownload will not find it later.
        /// </summary>
        private IEnumerator DoRequestDownload(string url, string localPath, string cmd, Action<string, string> callback, float timeout)
        {
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
            yield return www.SendWebRequest();
            if (www.responseCode == 200)
            {
                DownloadHandlerTexture.GetContent(www);
                string response;
                if (!AppConst.isWeb)
                {
                    byte[] download = www.downloadHandler.data;
                    File.WriteAllBytes(localPath, download);
                }
                response = "{\"data\":{\"file\":\"" + localPath + "\"},\"success\":true}";
                callback(cmd, response);

            }
            www.Dispose();
        }
        /// <summary>
        /// Shows the modal wait before the coroutine starts. DoRequestGet closes it on completion
        /// or error when showWait is set, and on timeout in every case.
        /// </summary>
        public void HttpGet(string url, string cmd, Action<string, string> callback, Dictionary<string, string> headers, float timeout = 10, bool showWait = true)
        {
            if (showWait)
            {
                GRoot.inst.ShowModalWait();
            }
            StartCoroutine(DoRequestGet(url, cmd, callback, timeout, showWait, headers));
        }

        /// <summary>
        /// The timeout is the sum of per-frame Time.deltaTime, checked before each frame, so it
        /// follows Time.timeScale. With a timeout of 10 at 60 fps, the request is abandoned after
        /// about 600 frames.
        /// </summary>
        private IEnumerator DoRequestGet(string url, string cmd, Action<string, string> callback, float timeout, bool showWait, Dictionary<string, string> headers)
        {
            WWW www;
            if (headers != null)
            {
                www = new WWW(url, null, headers);
            }
            else
            {
                www = new WWW(url);
            }
            var timer = 0f;
            while (!www.isDone)
            {
                if (timer > timeout)
                {
                    // On timeout the callback gets this fixed JSON error instead of a response.
                    string errorContent = "{\"error\":{\"code\":11112,\"message\":\"请求超时\",\"title\":\"\",\"type\":1},\"success\":false}";
                    GRoot.inst.CloseModalWait();
                    callback(cmd, errorContent);
                    www.Dispose();
                    yield break;
                }
                timer += UnityEngine.Time.deltaTime;
                yield return null;
            }
            // A non-empty error string goes to the callback as is, not wrapped in JSON; an empty
            // string counts as success.
            if (www.error != null && www.error != "")
            {
                if (showWait)
                {
                    GRoot.inst.CloseModalWait();
                }
                callback(cmd, www.error);
                www.Dispose();
                yield break;
            }
            if (showWait)
            {
                GRoot.inst.CloseModalWait();

            }
            callback(cmd, www.text);
            www.Dispose();
        }
        public void HttpPost(string url, string cmd, Action<string, string> callback, Dictionary<string, string> headers, Dictionary<object, object> postdata, float timeout = 10, bool showWait = true)
        {
            if (showWait)
            {
                GRoot.inst.ShowModalWait();
            }

            StartCoroutine(DoRequestPost(url, cmd, callback, postdata, timeout, showWait, headers));
        }

        /// <summary>
        /// An empty postdata gets a placeholder field post=post added to the caller's own
        /// dictionary before the form is built. Keys and values are sent as their ToString text.
        /// </summary>
        private IEnumerator DoRequestPost(string url, string cmd, Action<string, string> callback, Dictionary<object, object> postdata, float timeout, bool showWait, Dictionary<string, string> headers)
        {
            if (postdata.Values.Count == 0)
            {
                postdata.Add("post", "post");
            }
            WWWForm form = new WWWForm();
            foreach (var post in postdata)
            {
                form.AddField(post.Key.ToString(), post.Value.ToString());
            }
            WWW www = null;
            // With headers, the raw form bytes are sent with only the caller's headers, so the
            // form's own Content-Type is not added. Without headers, WWW uses the form as is.
            if (headers != null)
            {
                www = new WWW(url, form.data, headers);
            }
            else
            {
                www = new WWW(url, form);
            }
            var timer = 0f;
            // Uses the same frame-time timeout, error and modal handling as DoRequestGet.
            while (!www.isDone)
            {
                if (timer > timeout)
                {
                    string errorContent = "{\"error\":{\"code\":11112,\"message\":\"请求超时\",\"title\":\"\",\"type\":1},\"success\":false}";
                    GRoot.inst.CloseModalWait();
                    callback(cmd, errorContent);
                    www.Dispose();
                    yield break;
                }
                timer += UnityEngine.Time.deltaTime;
                yield return null;
            }
            if (www.error != null && www.error != "")
            {
                if (showWait)
                {
                    GRoot.inst.CloseModalWait();
                }
                callback(cmd, www.error);
                www.Dispose();
                yield break;
            }
            if (showWait)
            {
                GRoot.inst.CloseModalWait();

            }
            callback(cmd, www.text);
            www.Dispose();
        }
        public void GetWWWByHttp(string url, Action<string, string> callback)
        {
            StartCoroutine(GetWWW(url, callback));
        }
        /// <summary>
        /// A null url starts nothing and calls nothing. Otherwise the callback gets the url as its
        /// first argument and the downloaded text as its second.
        /// </summary>
        IEnumerator GetWWW(string url, Action<string, string> callback)
        {
            if (url != null)
            {
                UnityWebRequest www = UnityWebRequest.Get(url);
                yield return www.SendWebRequest();

                if (www.isDone)
                {
                    callback(url, www.downloadHandler.text);
                }
                www.Dispose();
            }
        }
        /// <summary>
        /// A type of 0 sends GET and any other value sends POST; both report through callback("1"
        /// or "0", text).
        /// </summary>
        public void HttpRequest(int type, string url, Dictionary<string, string> param, Action<string, string> callback)
        {
            if (type == 0)
            {
                StartCoroutine(RequestGET(url, param, callback));
            }
            else
            {
                StartCoroutine(RequestPOST(url, param, callback));
            }
        }

        IEnumerator RequestPOST(string url, Dictionary<string, string> message, Action<string, string> callback)
        {
            string str = "";
            // Pairs are joined without URL escaping: {a:1, b:2} gives the body a=1&b=2, and an
            // empty dictionary sends an empty body.
            if (message.Count > 0)
            {
                bool fir = true;
                str = "";
                foreach (var it in message)
                {
                    if (!fir)
                        str += "&";
                    else
                        fir = false;
                    str += it.Key + "=" + it.Value;
                }
            }
            else
            {
                str = "";
            }

            string str2 = str;
            byte[] ste = System.Text.Encoding.UTF8.GetBytes(str2.ToString());
            UnityWebRequest request = MakeWebRequest(url, "POST");
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded;charset=utf-8");
            request.uploadHandler = new UploadHandlerRaw(ste);
            request.downloadHandler = new DownloadHandlerBuffer();
            yield return request.SendWebRequest();

            // Only connection errors give "0"; HTTP error statuses still reach the callback as "1"
            // with the response body.
            if (request.result == UnityWebRequest.Result.ConnectionError)
            {
                string errerStr = string.Format("error :{0}", request.error);
                Debug.Log("httpPOST 请求错误:" + request.error);
                if (callback != null)
                {
                    callback("0", errerStr);
                }
            }
            else
            {
                string retstr = request.downloadHandler.text;

                if (callback != null)
                {
                    callback("1", retstr);
                }
            }
            request.Dispose();
        }

        IEnumerator RequestGET(string url, Dictionary<string, string> get, Action<string, string> callback)
        {
            string str = "";
            // {a:1, b:2} appends ?a=1&b=2 to the url, unescaped; with no parameters the url is
            // unchanged.
            if (get.Count > 0)
            {
                bool fir = true;
                str = "?";
                foreach (var it in get)
                {
                    if (!fir)
                        str += "&";
                    else
                        fir = false;
                    str += it.Key + "=" + it.Value;
                }
            }
            else
            {
                str = "";
            }

            UnityWebRequest request = new UnityWebRequest(url + str, "GET");
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json;charset=utf-8");
            yield return request.SendWebRequest();

            // Network failures give "0" with the error text; any response, including error
            // statuses, gives "1" with the body.
            if (request.isNetworkError)
            {
                string errerStr = string.Format("error :{0}", request.error);
                Debug.Log("httpGET 请求错误:" + request.error);
                if (callback != null)
                {
                    callback("0", errerStr);
                }
            }
            else
            {
                string retstr = request.downloadHandler.text;

                if (callback != null)
                {
                    callback("1", retstr);
                }
            }
            request.Dispose();
        }
        /// <summary>
        /// Returns a bare UnityWebRequest for url and method with no upload or download handler;
        /// RequestPOST attaches both.
        /// </summary>
        public UnityWebRequest MakeWebRequest(string url, string method)
        {
            UnityWebRequest webReq = null;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                webReq = new UnityWebRequest(url, method);
            }
            else
            {
                webReq = new UnityWebRequest(url, method);
            }

            return webReq;
        }
    }

    /// <summary>
    /// Certificate check for UnityWebRequest. It accepts a server certificate when an X509 chain
    /// can be built for it, with revocation checking turned off.
    /// </summary>
    public class AcceptAllCertificates : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            var cert = new X509Certificate2(certificateData);
            string pk = cert.GetPublicKeyString();
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return chain.Build(cert);
        }
    }
}
