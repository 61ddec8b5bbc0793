/*
 * Turns a raw server reply into one of two events: Success with the parsed JObject, or Error with
 * a code and message. A null or empty reply becomes -201 when the network is up and -200 when it
 * is down. Text that is not a JSON object also becomes -201. An object with an "error" key becomes
 * an error with that code, and any other object counts as success. Events fire on the caller's
 * thread, so subscribers that touch the UI must marshal it themselves.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Net.NetworkInformation;

namespace DorviDor.Util
{
    public class JsonAnalyzeHelper
    {
        public event SuccessDelegate Success;
        public event ErrorDelegate Error;

        /// <summary>
        /// With no subscriber the result is silently dropped.
        /// </summary>
        protected virtual void OnSuccess(JObject json)
        {
            if (Success != null)
            {
                Success(this, new SuccessEventArgs(json));
            }
        }

        /// <summary>
        /// Public so that callers can raise an error through the same channel.
        /// </summary>
        public virtual void OnError(int errorID, string errorMessage)
        {
            if (Error != null)
            {
                Error(this, new ErrorEventArgs(errorID, errorMessage));
            }
        }

        public delegate void ErrorDelegate(object sender, ErrorEventArgs e);
        public class ErrorEventArgs : EventArgs
        {
            public readonly int ErrorID;
            public readonly string ErrorMessage;
            public ErrorEventArgs(int errorID, string errorMessage)
            {
                this.ErrorID = errorID;
                this.ErrorMessage = errorMessage;
            }
        }

        public delegate void SuccessDelegate(object sender, SuccessEventArgs e);
        public class SuccessEventArgs : EventArgs
        {
            public readonly JObject Json;
            public SuccessEventArgs(JObject json)
            {
                this.Json = json;
            }
        }

        private string jsonString;

        public JsonAnalyzeHelper(string jsonString)
        {
            this.jsonString = jsonString;
        }

        public void Analyze()
        {
            // An empty reply is told apart by network state, so the user sees the likelier cause.
            if (jsonString != null && jsonString != "")
            {
                JObject json;
                try
                {
                    json = JObject.Parse(jsonString);
                }
                catch (JsonReaderException)
                {
                    //返回的不是json对象
                    OnError(-201, "服务器挂了");
                    // Returning here keeps the code below from running with an unassigned json.
                    return;
                }
                JToken outToken;
                int errorID;
                // The key's presence alone marks failure. For example, {"error":403,"message":"m"}
                // gives code 403, and a non-numeric error value falls back to -201. The message is
                // null if that key is absent.
                if (json.TryGetValue("error", out outToken))
                {
                    OnError(int.TryParse(outToken.ToString(), out errorID) ? errorID : -201, (string)json["message"]);
                }
                else
                {
                    OnSuccess(json);
                }
            }
            else
            {
                if (DeviceNetworkInformation.IsNetworkAvailable)
                {
                    OnError(-201, "服务器挂了");
                }
                else
                {
                    OnError(-200, "网络不可用");
                }
            }
        }
    }
}
