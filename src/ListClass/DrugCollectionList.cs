/*
 * Keeps the user's favourite drugs in one static collection shared by every instance and the
 * favourites page, with static helpers that find, add and remove entries by drug ID. Instances
 * sync the collection with the server through POST requests whose replies are parsed without
 * caching. Init fetches the stored IDs and then, in a second request, the drugs themselves, which
 * replace the collection. SaveDrugCollection uploads the current IDs. Response, carrying the
 * operation's type, is raised only after a successful parse; otherwise the inherited Error fires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorviDor.Http;
using DorviDor.Util;
using Newtonsoft.Json.Linq;

namespace DorviDor.ListClass
{
    /// <summary>
    /// 收藏药品表
    /// </summary>
    public class DrugCollectionList : BaseList
    {
        public enum Types
        {
            Load,
            SaveAndLogout,
            SaveAndQuit
        }

        public class ResonseEventArgs : EventArgs
        {
            public readonly Types Type;
            public ResonseEventArgs(Types type)
            {
                this.Type = type;
            }
        }

        public delegate void ResponseDelegate(object sender, ResonseEventArgs e);
        public event ResponseDelegate Response;
        protected virtual void OnResponse(Types type)
        {
            if (Response != null)
                Response(this, new ResonseEventArgs(type));
        }

        /// <summary>
        /// 收藏的药品
        /// </summary>
        public static ObservableCollection<DrugItem> Collection = new ObservableCollection<DrugItem>();

        /// <summary>
        /// The operation in progress; NoCache_Success reads it, together with uri, to choose the
        /// next step.
        /// </summary>
        private Types type;

        public static bool GetIsCollection(int id)
        {
            return Find(id) != null;
        }

        public static void AddCollection(int id, string name)
        {
            DrugItem item = new DrugItem();
            item.ID = id;
            item.CnName = name;
            item.ShowName = name;
            // For ID 12 and name "A B" this gives /DrugInfo.xaml?Type=brief&ID=12&ShowName=A%20B.
            item.uri = string.Format("/DrugInfo.xaml?Type=brief&ID={0}&ShowName={1}", id, Uri.EscapeDataString(name));
            // There is no duplicate check: adding an ID already present gives a second entry.
            Collection.Add(item);
        }

        public static void DeleteCollection(int id)
        {
            // An unknown ID makes Find return null, and removing null changes nothing.
            Collection.Remove(Find(id));
        }

        private static DrugItem Find(int id)
        {
            foreach (DrugItem item in Collection)
            {
                if (item.ID == id)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// 从服务器读取用户的收藏
        /// </summary>
        public void Init()
        {
            type = Types.Load;
            Send(UriString.ApiDrugCollection);
        }

        /// <summary>
        /// 上传用户的收藏
        /// </summary>
        public void SaveDrugCollection(Types type)
        {
            this.type = type;
            List<string> ids = new List<string>();
            foreach (DrugItem item in Collection)
                ids.Add(item.ID.ToString());
            // IDs 3 and 7 become "3,7"; an empty collection sends an empty string.
            AppUtil.AddEntryToDictionary(paramDictionary, "ids", string.Join(",", ids));
            Send(UriString.ApiDrugCollection);
        }

        private void Send(string uri)
        {
            // Remembered so NoCache_Success knows which endpoint the reply came from.
            this.uri = uri;
            HttpRequestHelper httpRequestHelper = new HttpRequestHelper(uri, paramDictionary, HttpRequestHelper.RequestMethod.POST);
            httpRequestHelper.Response += new HttpRequestHelper.ResponseDelegate(httpRequestHelper_Response);
            httpRequestHelper.SendRequest();
        }

        private void httpRequestHelper_Response(object sender, HttpRequestHelper.ResonseEventArgs e)
        {
            StartJsonAnalyze(e.Response, false);
        }

        protected override void NoCache_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            base.NoCache_Success(sender, e);
            if (type != Types.Load)
            {
                OnResponse(type);
            }
            else if (uri == UriString.ApiDrugCollection)
            {
                //先取收藏的药品ID 再批量取药品
                AppUtil.AddEntryToDictionary(paramDictionary, "ids", string.Join(",", e.Json["data"].ToObject<string[]>()));
                // The first reply's IDs, for example ["3","7"] joined as "3,7", ride in the same
                // parameters. Because uri now names the batch endpoint, this request's reply takes
                // the last branch.
                Send(UriString.ApiBatchGetDrugs);
            }
            else
            {
                // The old list is cleared only once the batch reply has parsed.
                Collection.Clear();
                foreach (JObject jo in e.Json["data"])
                    AddCollection((int)jo["drugId"], (string)jo["showName"]);
                OnResponse(type);
            }
        }
    }
}
