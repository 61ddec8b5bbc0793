/*
 * Requests the entries of one category by its ID from the category endpoint, using the request and
 * cache flow that BaseList provides. When a successful reply arrives, the "data" array becomes
 * CategoryItem objects. The first entry's "child" array is converted too, and that entry's
 * "containChild" flag is read. Response then carries all three results together. Subscribe to
 * Response before calling GetList, because the event is raised only when Success is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using DorviDor.Http;
using DorviDor.Util;
using Newtonsoft.Json.Linq;

namespace DorviDor.ListClass
{
    public class CategoryList : BaseList
    {
        /// <summary>
        /// The fields are readonly and fixed at construction: the top-level list, the first entry's
        /// converted children, that entry's child flag and the success flag.
        /// </summary>
        public class ResonseEventArgs : EventArgs
        {
            public readonly List<CategoryItem> CategoryList;
            public readonly List<CategoryItem> CategoryListOfFirstChild;
            public readonly bool ContainChild;
            public readonly bool Success;

            public ResonseEventArgs(List<CategoryItem> categoryList, List<CategoryItem> categoryListOfFirstChild, bool containChild, bool success)
            {
                this.CategoryList = categoryList;
                this.CategoryListOfFirstChild = categoryListOfFirstChild;
                this.ContainChild = containChild;
                this.Success = success;
            }
        }

        public delegate void ResponseDelegate(object sender, ResonseEventArgs e);
        public event ResponseDelegate Response;
        /// <summary>
        /// The event is raised only when a handler is attached; with none, the converted lists are
        /// kept in the private fields and go nowhere else.
        /// </summary>
        protected virtual void OnResponse(List<CategoryItem> categoryList, List<CategoryItem> categoryListOfFirstChild, bool containChild, bool success)
        {
            if (Response != null)
                Response(this, new ResonseEventArgs(categoryList, categoryListOfFirstChild, containChild, success));
        }

        private List<CategoryItem> categoryList;
        private List<CategoryItem> categoryListOfFirstChild;
        private bool containChild;

        /// <summary>
        /// 类别表的ID
        /// </summary>
        public int CategoryID { get; private set; }
        
        /// <summary>
        /// Only stores the ID; nothing is sent until GetList runs.
        /// </summary>
        public CategoryList(int categoryID)
        {
            CategoryID = categoryID;
        }

        /// <summary>
        /// 获取类别表
        /// </summary>
        public override void GetList()
        {
            this.uri = UriString.ApiCategoryForm;
            this.paramDictionary.Add("categoryId", CategoryID.ToString());
            base.GetList();
        }

        /// <summary>
        /// The base handler runs first and Success is checked after it; when Success is false no
        /// event is raised, so subscribers hear nothing on this path.
        /// </summary>
        protected override void Cache_Success(object sender, JsonAnalyzeHelper.SuccessEventArgs e)
        {
            base.Cache_Success(sender, e);
            if (Success)
            {
                categoryList = GetListOfCategoryItem(e.Json["data"] as JArray);
                // An empty data array has no first entry: no children, so the category's drugs are
                // listed.
                JToken first = e.Json["data"].First;
                // Only the first entry's children are converted here. For data [{id:3,
                // containChild:true, child:[{id:7,…}]}, {id:4,…}], the child list holds item 7,
                // containChild is true, and entry 4 keeps its own children only as the raw Child
                // array.
                categoryListOfFirstChild = GetListOfCategoryItem(first == null ? null : first["child"] as JArray);
                containChild = first != null && (bool)first["containChild"];
                OnResponse(categoryList, categoryListOfFirstChild, containChild, Success);
            }
        }

        /// <summary>
        /// A null array gives an empty list, never null, so callers can iterate the result without
        /// a check.
        /// </summary>
        private List<CategoryItem> GetListOfCategoryItem(JArray jArray)
        {
            List<CategoryItem> list = new List<CategoryItem>();
            if (jArray != null)
            {
                foreach (JObject jo in jArray)
                {
                    CategoryItem item = new CategoryItem();
                    // These int casts throw when the key is missing or its value is null, which
                    // ends the loop with an exception rather than skipping the entry.
                    item.ID = (int)jo["id"];
                    item.CnName = (string)jo["cnName"];
                    item.EngName = (string)jo["engName"];
                    item.Position = (int)jo["position"];
                    item.SupID = (int)jo["supId"];

                    JToken outToken;
                    // containChild and child are optional per entry, unlike the five fields above;
                    // when absent, the item's defaults stay.
                    if (jo.TryGetValue("containChild", out outToken))
                        item.ContainChild = (bool)outToken;
                    if (jo.TryGetValue("child", out outToken))
                        item.Child = (JArray)outToken;

                    item.ShowName = item.CnName;
                    // The name is percent-escaped for the page address: ID 12 with CnName "A B"
                    // gives /CategoryFormItem.xaml?ID=12&ShowName=A%20B.
                    item.uri = String.Format("/CategoryFormItem.xaml?ID={0}&ShowName={1}", item.ID, Uri.EscapeDataString(item.CnName));
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
