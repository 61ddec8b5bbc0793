/*
 * Caches one text response per request URL in the app's isolated storage, under /Cache, with a
 * file name hashed from the URL and its parameters. The constructor fixes the file path and
 * creates the directory. Callers then check HasCache, read with LoadCache, or write with
 * SaveCache. Freshness comes from the file's creation time, and SaveCache resets that time by
 * deleting the old file before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;
using DorviDor.Util;
using Newtonsoft.Json;

namespace DorviDor.File
{
    /// <summary>
    /// 此类中涉及到数据的所有操作，调用者只需关注HasCache,LoadCache和SaveCache三个方法即可。
    /// </summary>
    public class CacheHelper
    {
        string cachePath;
        /// <summary>
        /// One handle to the app's isolated storage, shared by every instance.
        /// </summary>
        static IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
        /// <summary>
        /// Lifetime in whole days. HasCache treats a file as stale once its age in whole days
        /// reaches this value.
        /// </summary>
        int cacheLive = 1; //缓存时间，为一天

        public CacheHelper(string uri, Dictionary<string, string> paramDictionary)
        {
            // The query text is built by walking the dictionary, so both the entries and their
            // order become part of the cache key.
            uri = uri + "?" + AppUtil.GetEntryString(paramDictionary);
            // The file name is the SHA-1 of the URL, which stays the same from one start to the
            // next (string.GetHashCode does not).
            cachePath = "/Cache/" + BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(uri))).Replace("-", "");
            CreateDirectory();
        }


        private void CreateDirectory()
        {
            if (!store.DirectoryExists("/Cache"))
                store.CreateDirectory("/Cache");
        }

        public bool HasCache()
        {
            if (store.FileExists(cachePath))
            {
                DateTimeOffset createTime = store.GetCreationTime(cachePath);

                // With cacheLive at 1 this test is Days > 0. A file 23 hours old gives 0 days and
                // counts as fresh; one 25 hours old gives 1 and counts as stale.
                if ((DateTime.Now - createTime).Days > (cacheLive - 1))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public string LoadCache()
        {
            string data = null;
            try
            {
                using (IsolatedStorageFileStream isolatedFileStream = store.OpenFile(cachePath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(isolatedFileStream))
                    {
                        data = reader.ReadToEnd();
                    }
                }
            }
            catch //文件读取出现问题
            {
            }
            // Returns null when the file is missing or any read fails, so callers get null rather
            // than an exception.
            return data;
        }

        public void SaveCache(string cache)
        {
            try
            {
                // Deleting first makes the new file's creation time equal to the save time that
                // HasCache measures. It also stops OpenOrCreate, which does not truncate, from
                // leaving old bytes after a shorter new text.
                DeleteCache();
                using (IsolatedStorageFileStream isolatedFileStream = store.OpenFile(cachePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(isolatedFileStream))
                    {
                        writer.Write(cache);
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Does nothing if the file is absent, and stays silent if the delete fails.
        /// </summary>
        public void DeleteCache()
        {
            try
            {
                if (store.FileExists(cachePath))
                    store.DeleteFile(cachePath);
            }
            catch
            {
            }
        }
    }
}
