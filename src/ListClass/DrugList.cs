/*
 * Runs a paged drug search. Each GetList call fills the inherited request URI and parameters with
 * the search terms and the next page number, then hands off to the base class. When the base
 * reports success through Cache_Success, the JSON "data" array becomes DrugItem objects and the
 * running total grows. Response is then raised with that page's items, the server's total count
 * and whether more pages remain. The running total is the state carried between calls; it decides
 * both the next page number and the has-next flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DorviDor.Http;
using DorviDor.Util;
using DorviDor.File;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace DorviDor.ListClass
{
    public class DrugList:BaseList
    {
        List<DrugItem> drugList;
        int Count;            //返回的数据总数
        string Key;           //查询关键字
        int CategoryID;       //分类ID
        string Indication;    //适应症
        int Page;             //请求第几页数据
        bool HasNextPage;     //是否有下一页
        /// <summary>
        /// Items received across all pages so far. It only grows, and it drives both the next page
        /// number and HasNextPage.
        /// </summary>
        int total = 0;        //已经请求的数据总数

        private int PageSize = 20;

        
        public DrugList(string key,int categoryID, string indication)
        {
            drugList = new List<DrugItem>();
            this.Key = key;
            this.CategoryID = categoryID;
            this.Indication = indication;
        }

        public override void GetList()
        {            
            // With a page size of 20, total 0 gives page 1, total 20 gives page 2 and total 40
            // gives page 3.
            this.Page = total / PageSize + 1;
            uri = UriString.ApiSearchDrugs;
            // AddEntryToDictionary overwrites existing keys, so a repeated call replaces the
            // earlier page number instead of adding a duplicate key.
            AppUtil.AddEntryToDictionary(paramDictionary, "key", this.Key);
            AppUtil.AddEntryToDictionary(paramDictionary, "category", this.CategoryID.ToString());
            AppUtil.AddEntryToDictionary(paramDictionary, "indication", this.Indication);
            AppUtil.AddEntryToDictionary(paramDictionary, "page", this.Page.ToString());

            base.GetList();            
        }

        #region 数据获取成功后执行相应操作
        protected override void Cache_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            // The base call must come first because it sets Success, which is checked on the next
            // line.
            base.Cache_Success(sender, e);
            if (Success)
            {
                Count = (int)e.Json["count"];
                // drugList holds only the page just received, not the results gathered so far.
                drugList = GetListOfDrugItem(e.Json["data"] as JArray);
                total += drugList.Count;

                // Example: a count of 45 with pages of 20, 20 and 5 gives totals of 20, 40 and 45,
                // so HasNextPage is true, true, then false.
                HasNextPage = Count > total;
                OnResponse(drugList, Count, Success, HasNextPage);
            }
        }
        #endregion

        private List<DrugItem> GetListOfDrugItem(JArray jArray)
        {
            List<DrugItem> drugItems = new List<DrugItem>();

            // A null or missing "data" array yields an empty list.
            if (jArray != null)
            {
                DrugItem item;
                foreach (JObject obj in jArray)
                {
                    item = new DrugItem();
                    // Each object needs drugId and showName. A missing drugId fails the int cast,
                    // and a null showName makes EscapeDataString throw.
                    item.ID = (int)obj["drugId"];
                    item.CnName = (string)obj["cnName"];
                    item.EngName = (string)obj["engName"];
                    item.CommonName = (string)obj["commonName"];
                    item.ShowName = (string)obj["showName"];
                    // Escaping keeps characters such as & or = in the name from splitting the
                    // query string; for example, "A&B" becomes "A%26B".
                    item.uri = string.Format("/DrugInfo.xaml?Type=brief&ID={0}&ShowName={1}", item.ID, Uri.EscapeDataString(item.ShowName));

                    drugItems.Add(item);
                }       
            }

            return drugItems;
        }

        #region DrugList响应事件
        public event ResponseDelegate Response;

        public delegate void ResponseDelegate(object sender, ResonseEventArgs e);

        protected virtual void OnResponse(List<DrugItem> drugList, int count, bool success, bool hasNextPage)
        {
            if (this.Response != null)
                Response(this, new ResonseEventArgs(drugList, count, success, hasNextPage));
        }


        public class ResonseEventArgs : System.EventArgs
        {
            public readonly List<DrugItem> DrugList;
            public readonly int Count;
            public readonly bool Success;
            public readonly bool HasNextPage;

            public ResonseEventArgs(List<DrugItem> drugList, int count, bool success, bool hasNextPage)
            {
                this.DrugList = drugList;
                this.Count = count;
                this.Success = success;
                this.HasNextPage = hasNextPage;
            }
        }
        #endregion 
 
    }
}
