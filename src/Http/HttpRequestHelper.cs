/*
 * Sends one form-encoded request asynchronously and reports the reply body through the Response
 * event. The parameters are flattened once in the constructor. For GET, SendRequest appends them
 * to the query string; for POST, it opens the request stream, and RequestStreamCallback writes
 * them as UTF-8 and then asks for the response. ResponseCallback reads the whole body. A
 * WebException at any step is reported as an empty string, so listeners see failure the same way
 * as an empty reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using DorviDor.Util;

namespace DorviDor.Http
{
    /// <summary>
    /// Http请求类
    /// </summary>
    public class HttpRequestHelper
    {
        public enum RequestMethod
        {
            GET,
            POST
        }

        public class ResonseEventArgs : EventArgs
        {
            public readonly string Response;
            public ResonseEventArgs(string response)
            {
                this.Response = response;
            }
        }

        public delegate void ResponseDelegate(object sender, ResonseEventArgs e);
        public event ResponseDelegate Response;
        protected virtual void OnResponse(string response)
        {
            if (Response != null)
                Response(this, new ResonseEventArgs(response));
        }

        private string uri;
        private string param;
        private RequestMethod method;
        /// <summary>
        /// The callbacks end the operation on this field rather than on the async state, so an
        /// instance carries one request at a time.
        /// </summary>
        private WebRequest request;

        public HttpRequestHelper(string uri, Dictionary<string, string> paramDictionary, RequestMethod method)
        {
            this.uri = uri;
            // Built once here, so entries added to the dictionary afterwards don't reach this
            // request.
            this.param = AppUtil.GetEntryString(paramDictionary);
            this.method = method;
        }

        /// <summary>
        /// 基本参数：设备ID、应用代码、版本和登录令牌
        /// </summary>
        public static Dictionary<string, string> GetBasicParamsDictionary()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("mc", App.DUID);
            param.Add("ac", App.AppCode);
            param.Add("v", typeof(App).Assembly.GetName().Version.ToString());
            param.Add("token", App.Token);
            return param;
        }

        /// <summary>
        /// 发送异步请求，失败时返回空字符串
        /// </summary>
        public void SendRequest()
        {
            try
            {
                if (method == RequestMethod.GET)
                {
                    // With param "a=1&b=2", the address becomes uri + "?a=1&b=2".
                    request = WebRequest.Create(uri + "?" + param);
                    request.BeginGetResponse(ResponseCallback, null);
                }
                else
                {
                    request = WebRequest.Create(uri);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.BeginGetRequestStream(RequestStreamCallback, null);
                }
            }
            catch (WebException)
            {
                // Only catches what is thrown while starting; failures during the exchange are
                // handled in the callbacks.
                OnResponse("");
            }
        }

        private void RequestStreamCallback(IAsyncResult asyncResult)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(param);
                // The using block closes the body stream before BeginGetResponse, so the response
                // is requested only after the whole body is written.
                using (Stream stream = request.EndGetRequestStream(asyncResult))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                request.BeginGetResponse(ResponseCallback, null);
            }
            catch (WebException)
            {
                OnResponse("");
            }
        }

        private void ResponseCallback(IAsyncResult asyncResult)
        {
            string response = "";
            try
            {
                using (WebResponse webResponse = request.EndGetResponse(asyncResult))
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    response = reader.ReadToEnd();
                }
            }
            catch (WebException)
            {
            }
            OnResponse(response);
        }
    }
}
