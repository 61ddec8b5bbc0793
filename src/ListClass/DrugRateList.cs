/*
 * Reads and sets the rating of one drug. GetDrugRate goes through BaseList's GetList and cached
 * success path, then raises GetDrugRateResonse with the ID, rate, mark flag and a display item.
 * SetDrugRate posts the rating directly with HttpRequestHelper and hands the raw reply to the base
 * JSON analysis. NoCache_Success then raises SetDrugRateResonse and deletes any cache held by
 * cacheHelper. Both events wrap the rate in a DrugInfoItem flagged IsRate and labelled with the
 * rating caption.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using DorviDor.Util;
using DorviDor.Http;

namespace DorviDor.ListClass
{
    public class DrugRateList : BaseList
    {
        public class GetDrugRateResonseEventArgs : EventArgs
        {
            public readonly bool Success;
            public readonly int DrugID;
            public readonly float Rate;
            public readonly bool IsMark;
            public readonly DrugInfoItem RateItem;

            public GetDrugRateResonseEventArgs(bool success, int drugID, float rate, bool isMark ,DrugInfoItem rateItem)
            {
                this.Success = success;
                DrugID = drugID;
                Rate = rate;
                IsMark = isMark;
                RateItem = rateItem;
            }
        }

        public delegate void GetDrugRateResonseDelegate(object sender, GetDrugRateResonseEventArgs e);
        public event GetDrugRateResonseDelegate GetDrugRateResonse;
        protected virtual void OnGetDrugRateResonse(bool success, int drugID, float rate, bool isMark, DrugInfoItem rateItem)
        {
            if (GetDrugRateResonse != null)
                GetDrugRateResonse(this, new GetDrugRateResonseEventArgs(success, drugID, rate, isMark, rateItem));
        }

        public class SetDrugRateResonseEventArgs : EventArgs
        {
            public readonly bool Success;
            public readonly int DrugID;
            public readonly float Rate;
            public readonly DrugInfoItem RateItem;

            public SetDrugRateResonseEventArgs(bool success, int drugID, float rate, DrugInfoItem rateItem)
            {
                Success = success;
                DrugID = drugID;
                Rate = rate;
                RateItem = rateItem;
            }
        }

        public delegate void SetDrugRateResonseDelegate(object sender, SetDrugRateResonseEventArgs e);
        public event SetDrugRateResonseDelegate SetDrugRateResonse;
        protected virtual void OnSetDrugRateResonse(bool success ,int drugID, float rate, DrugInfoItem rateItem)
        {
            if (SetDrugRateResonse != null)
                SetDrugRateResonse(this, new SetDrugRateResonseEventArgs(success ,drugID, rate, rateItem));
        }

        private int ID;
        /// <summary>
        /// Caption of the rating item built by NewRateItem; it names a maximum of 5.
        /// </summary>
        private string rateItemShowName = "医师评分（满分5）";

        /// <summary>
        /// Stores the drug ID only; neither reading nor setting starts here.
        /// </summary>
        public DrugRateList(int ID)
        {
            this.ID = ID;
        }

        /// <summary>
        /// 获取药品评分
        /// </summary>
        public void GetDrugRate()
        {
            // Reuses the inherited uri and parameter fields, then GetList, so the reply comes back
            // through Cache_Success below.
            this.uri = UriString.ApiGetDrugRate;
            this.paramDictionary.Add("id", ID.ToString());
            this.GetList();
        }

        /// <summary>
        /// The ID in the event comes from the reply, not from this instance. For data {id:42,
        /// rate:4.5, mark:true}, the event carries 42, 4.5f, true and an item whose Rate is 4.5.
        /// </summary>
        protected override void Cache_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            base.Cache_Success(sender, e);
            if (Success)
            {
                int id = (int)e.Json["data"]["id"];
                float rate = (float)e.Json["data"]["rate"];
                bool isMark = (bool)e.Json["data"]["mark"];
                DrugInfoItem rateItem = NewRateItem(rate);
                OnGetDrugRateResonse(Success, id, rate, isMark, rateItem);
            }
        }

        private DrugInfoItem NewRateItem(float rate)
        {
            DrugInfoItem item = new DrugInfoItem()
            {
                ShowName = rateItemShowName,
                Rate = rate,
                IsRate = true
            };
            return item;
        }

        /// <summary>
        /// 为药品评分
        /// </summary>
        public void SetDrugRate(int rate)
        {
            // A separate dictionary is built from the basic parameters, so the fields GetDrugRate
            // filled are left alone. A rate of 4 is sent as "4" in a POST.
            Dictionary<string, string> tempParamDictionary = HttpRequestHelper.GetBasicParamsDictionary();
            tempParamDictionary.Add("id", ID.ToString());
            tempParamDictionary.Add("rate", rate.ToString());

            HttpRequestHelper httpRequestHelper = new HttpRequestHelper(UriString.ApiSetDrugRate, tempParamDictionary, HttpRequestHelper.RequestMethod.POST);
            httpRequestHelper.Response += new HttpRequestHelper.ResponseDelegate(SetDrugRate_Response);
            httpRequestHelper.SendRequest();
        }

        private void SetDrugRate_Response(object sender, HttpRequestHelper.ResonseEventArgs e)
        {
            base.StartJsonAnalyze(e.Response, false);
        }

        /// <summary>
        /// Success is read directly from the reply rather than from the base Success property.
        /// </summary>
        protected override void NoCache_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            base.NoCache_Success(sender, e);
            bool success = (bool)e.Json["success"];
            // A refusal may come without a data object.
            if (!success)
            {
                // On refusal the event carries this instance's ID, a rate of 0 and no item.
                OnSetDrugRateResonse(false, ID, 0, null);
                return;
            }
            int id = (int)e.Json["data"]["id"];
            float rate = (float)e.Json["data"]["rate"];

            DrugInfoItem rateItem = NewRateItem(rate);

            // The cache is deleted only after a successful set and only when a cacheHelper exists,
            // before subscribers are told.
            if (cacheHelper != null)
                cacheHelper.DeleteCache();

            OnSetDrugRateResonse(success, id, rate, rateItem);
        }
    }
}
