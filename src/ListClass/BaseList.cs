/*
 * Subclasses set uri and parameters and call GetList, which replays cached JSON when the
 * CacheHelper has some and otherwise POSTs the request. Every reply goes through a new
 * JsonAnalyzeHelper. On success, Success is set and a fresh server reply is written raw to the
 * cache; parse or server errors are passed on through Error. So within this class the cache only
 * receives replies that parsed successfully.
 */
using System.Collections.Generic;
using DorviDor.File;
using DorviDor.Http;
using DorviDor.Util;

namespace DorviDor.ListClass
{
    /// <summary>
    /// 列表归集基类：请求服务器或读取缓存，并解析返回的json
    /// </summary>
    public class BaseList
    {
        public event JsonAnalyzeHelper.ErrorDelegate Error;

        protected string uri;
        /// <summary>
        /// Filled once per instance, so it carries the token App held when the list was created.
        /// </summary>
        protected Dictionary<string, string> paramDictionary = HttpRequestHelper.GetBasicParamsDictionary();
        protected CacheHelper cacheHelper;
        protected JsonAnalyzeHelper jsonAnalyzeHelper;
        /// <summary>
        /// Only set to true by the success handlers here; nothing in this class resets it.
        /// </summary>
        protected bool Success;
        /// <summary>
        /// 从服务器返回、还未缓存的数据
        /// </summary>
        private string response;

        /// <summary>
        /// 获取列表：缓存有效时读缓存，否则请求服务器
        /// </summary>
        public virtual void GetList()
        {
            cacheHelper = new CacheHelper(uri, paramDictionary);
            if (cacheHelper.HasCache())
            {
                // Cached JSON leaves response null, so Cache_Success won't write it back.
                StartJsonAnalyze(cacheHelper.LoadCache(), true);
                return;
            }
            HttpRequestHelper httpRequestHelper = new HttpRequestHelper(uri, paramDictionary, HttpRequestHelper.RequestMethod.POST);
            httpRequestHelper.Response += new HttpRequestHelper.ResponseDelegate(httpRequestHelper_Response);
            httpRequestHelper.SendRequest();
        }

        private void httpRequestHelper_Response(object sender, HttpRequestHelper.ResonseEventArgs e)
        {
            // Kept raw until parsing succeeds; Cache_Success then saves it and clears it.
            response = e.Response;
            StartJsonAnalyze(e.Response, true);
        }

        /// <summary>
        /// 解析json，cache为true时成功的数据写入缓存
        /// </summary>
        protected void StartJsonAnalyze(string json, bool cache)
        {
            jsonAnalyzeHelper = new JsonAnalyzeHelper(json);
            if (cache)
                jsonAnalyzeHelper.Success += new JsonAnalyzeHelper.SuccessDelegate(Cache_Success);
            else
                jsonAnalyzeHelper.Success += new JsonAnalyzeHelper.SuccessDelegate(NoCache_Success);
            jsonAnalyzeHelper.Error += new JsonAnalyzeHelper.ErrorDelegate(jsonAnalyzeHelper_Error);
            jsonAnalyzeHelper.Analyze();
        }

        protected virtual void Cache_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            Success = true;
            if (response != null)
            {
                cacheHelper.SaveCache(response);
                response = null;
            }
        }

        protected virtual void NoCache_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            Success = true;
        }

        private void jsonAnalyzeHelper_Error(object sender, JsonAnalyzeHelper.ErrorEventArgs e)
        {
            // Forwarded with the list, not the parser, as sender.
            if (Error != null)
                Error(this, e);
        }
    }
}
