/*
 * Fetches either the brief or the detail view of one drug, chosen by a type string, from the
 * matching endpoint with the drug's ID. On a successful brief reply, the drug's ID and names come
 * from the top level of the JSON. These are kept in fields and used in every item's page address.
 * The "data" array is turned into DrugInfoItem objects recursively: detail values are decrypted
 * with App.MasterPassword, then every string value has its HTML tags stripped and common entities
 * decoded. A top-level decryption failure is reported as error -199 through the shared JSON helper
 * instead of raising Response.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Newtonsoft.Json.Linq;
using DorviDor.Util;
using System.Text.RegularExpressions;
using DorviDor.Http;

namespace DorviDor.ListClass
{
    public class DrugInfoList : BaseList
    {
        public class ResonseEventArgs : EventArgs
        {
            public readonly List<DrugInfoItem> DrugInfoList;
            public readonly bool Success;
            public readonly int DrugID;
            public readonly string CnName;
            public readonly string EngName;
            public readonly string CommonName;

            public ResonseEventArgs(List<DrugInfoItem> drugInfoList, bool success, int drugID, string cnName, string engName, string commonName)
            {
                this.DrugInfoList = drugInfoList;
                this.Success = success;
                this.DrugID = drugID;
                this.CnName = cnName;
                this.EngName = engName;
                this.CommonName = commonName;
            }
        }

        public delegate void ResponseDelegate(object sender, ResonseEventArgs e);
        public event ResponseDelegate Response;
        protected virtual void OnResponse(List<DrugInfoItem> drugInfoList, bool success, int drugID, string cnName, string engName, string commonName)
        {
            if (Response != null)
                Response(this, new ResonseEventArgs(drugInfoList, success, drugID, cnName, engName, commonName));
        }

        private List<DrugInfoItem> drugInfoList;
        public int ID { get; private set; }
        private int drugID;
        private string cnName;
        private string engName;
        private string commonName;
        private string type;

        /// <summary>
        /// type is compared exactly against "brief" and "detail"; any other value chooses no
        /// address here and, during parsing, leaves each string value empty.
        /// </summary>
        public DrugInfoList(string type, int id)
        {
            this.type = type;
            ID = id;
        }

        /// <summary>
        /// 获取药品详细信息
        /// </summary>
        public override void GetList()
        {
            if (type == "brief")
                this.uri = UriString.ApiDrugBrief;

            if (type == "detail")
                this.uri = UriString.ApiDrugDetail;
            this.paramDictionary.Add("id", ID.ToString());
            base.GetList();
        }

        /// <summary>
        /// For a detail instance the header fields are never assigned, so Response carries drug ID
        /// 0 and null names, and item addresses use ID 0.
        /// </summary>
        protected override void Cache_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            base.Cache_Success(sender, e);
            if (Success)
            {
                if (type == "brief")
                {
                    drugID = (int)e.Json["drugId"];
                    cnName = (string)e.Json["cnName"];
                    engName = (string)e.Json["engName"];
                    commonName = (string)e.Json["commonName"];
                }

                // Null comes back only when decryption fails at the top level. A failure inside a
                // nested array leaves that item's ValueList null while parsing of the rest
                // continues.
                drugInfoList = GetListOfDrugInfoItem(e.Json["data"] as JArray);
                if (drugInfoList == null)
                {
                    // The early return means Response is not raised, so subscribers learn of the
                    // failure only through the helper's error path.
                    jsonAnalyzeHelper.OnError(-199, "解密失败");
                    return;
                }
                    
                OnResponse(drugInfoList, Success, drugID, cnName, engName, commonName);
            }
        }

        /// <summary>
        /// Objects without "value" are skipped, as are empty string values. Any non-string value is
        /// parsed as a nested array. A JSON boolean or number therefore gives "as JArray" null,
        /// which becomes an empty ValueList with ValueString left unset.
        /// </summary>
        private List<DrugInfoItem> GetListOfDrugInfoItem(JArray jArray)
        {
            List<DrugInfoItem> list = new List<DrugInfoItem>();
            if (jArray != null)
            {
                foreach (JObject jo in jArray)
                {
                    JToken outToken;
                    if (jo.TryGetValue("value", out outToken))
                    {
                        DrugInfoItem item = new DrugInfoItem();

                        if (outToken.Type == JTokenType.String)
                        {
                            string valueString = "";
                            if ((string)outToken == "")
                                continue;

                            if (type == "brief")
                            {
                                valueString = (string)outToken;
                            }
 
                            if (type == "detail")
                            {
                                // A fresh Security is built for each value, and any exception from
                                // Decrypt abandons this whole level by returning null.
                                Security security = new Security(App.MasterPassword);
                                try
                                {
                                    valueString = security.Decrypt((string)outToken);
                                }
                                catch
                                {
                                    return null;
                                }
                            }

                            // Tags are removed before entities are decoded, so "<p>a&amp;b</p>"
                            // becomes "a&b" and "&lt;b&gt;" survives as "<b>". Because &amp; is
                            // decoded after &lt;, "&amp;lt;" ends as "&lt;" rather than "<".
                            string regex = @"<[^>]*>";
                            item.ValueString = Regex.Replace(valueString, regex, string.Empty, RegexOptions.IgnoreCase)
                                .Replace("&nbsp;", " ")
                                .Replace("&lt;", "<")
                                .Replace("&gt;", ">")
                                .Replace("&amp;", "&")
                                .Replace("&quot;", "\"")
                                .Replace("&apos;", "'");
                        }
                        else
                        {
                            item.ValueList = GetListOfDrugInfoItem(outToken as JArray);
                        }
                        
                        item.CnName = (string)jo["cnName"];
                        item.EngName = (string)jo["engName"];

                        item.ShowName = item.CnName;
                        // The address opens the drug's detail page with the drug name as ShowName
                        // and this entry's name as ScrollName. With drugID 42, cnName "X" and an
                        // entry "Usage", it reads
                        // /DrugInfo.xaml?Type=detail&ID=42&ShowName=X&ScrollName=Usage. A null
                        // cnName becomes "".
                        item.uri = String.Format("/DrugInfo.xaml?Type=detail&ID={0}&ShowName={1}&ScrollName={2}", drugID, Uri.EscapeDataString(cnName ?? ""), item.ShowName);

                        // Only the exact strings "true" and "false" are turned into yes and no; a
                        // JSON boolean value never reaches here as text, and other strings are
                        // kept.
                        if (item.ShowName == "是否OTC")
                        {
                            if (item.ValueString == "true")
                                item.ValueString = "是";
                            if (item.ValueString == "false")
                                item.ValueString = "否";                            
                        }

                        // Only the exact uppercase letters A, B, C, D and X are replaced by their
                        // full pregnancy-category text; any other value, lowercase included, is
                        // shown unchanged.
                        if (item.ShowName == "FDA妊娠药物分级")
                        {                            
                            if (item.ValueString == "A")
                                item.ValueString = "有充分证据证明，在对孕早期妇女进行的充分严格的对照研究中未见到对胎儿产生损害（在其后6个月中也未见到危害证据）。";
                            if (item.ValueString == "B")
                                item.ValueString = "尚未进行孕妇研究，但在动物繁殖性研究中，未见到对胎儿的影响，并且孕妇使用该药品的的治疗获益可能胜于其潜在危害。或者，该药品尚未进行动物试验，也没有对孕妇进行充分严格的对照研究。";
                            if (item.ValueString == "C")
                                item.ValueString = "动物繁殖性研究证明该药品对胎儿有毒副作用，但尚未对孕妇进行充分严格的对照研究，并且孕妇使用该药品的的治疗获益可能胜于其潜在危害；或者，该药品尚未进行动物试验，也没有对孕妇进行充分严格的对照研究。";
                            if (item.ValueString == "D")
                                item.ValueString = "调查或市场经验等研究显示，该药品有危害人类胎儿的明确证据；但在某些情况(如孕妇存在严重的、危及生命的疾病，没有更安全的药物可供使用，或药物虽安全但使用无效)，孕妇用药的获益大于危害。";
                            if (item.ValueString == "X")
                                item.ValueString = "人体及动物试验均证实有明确的致胎儿畸形或者有来自调查或市场经验报道的胎儿危害，而且妊娠妇女使用该药物的危险远高于任何可能的获益（比如存在更安全的药物或治疗方法），因而禁用于妊娠或即将妊娠的患者。";
                        }

                        list.Add(item);
                    }
                }
            }
            return list;
        }
    }
}
