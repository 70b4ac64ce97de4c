/*
 * Returns step tips from an in-memory cache and loads them in the background on a miss. BeginLoad
 * returns the cached tip at once, or returns null after starting a task that fetches the tips for
 * the key through ResourceManager, Base64-decodes the matching entry, caches it and passes it to
 * the callback. The callback runs only on a miss, on a thread-pool thread, and receives null when
 * nothing usable was found or decoding failed.
 */
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    public class StepTipsResource
    {
        class Cache
        {
            private Dictionary<string, StepTipsResponseModel> cache = new Dictionary<string, StepTipsResponseModel>();
            private readonly object cacheSyncObj = new object();

            public StepTipsResponseModel Get(string key)
            {
                // TryEnter does not wait, so when another thread holds the lock Get reports a miss
                // and BeginLoad starts a new load instead of blocking.
                if (System.Threading.Monitor.TryEnter(cacheSyncObj))
                {
                    try
                    {
                        if (cache.Keys.Contains(key)) return cache[key];
                        return null;
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(cacheSyncObj);
                    }
                }
                else
                {
                    return null;
                }
            }

            public void AddOrUpdateResource(string key, StepTipsResponseModel resource)
            {
                System.Threading.Monitor.Enter(cacheSyncObj);
                try
                {
                    cache[key] = resource;
                }
                finally
                {
                    System.Threading.Monitor.Exit(cacheSyncObj);
                }
            }
        }

        private static StepTipsResource _singleInstance;
        public static StepTipsResource SingleInstance
        {
            get
            {
                if (_singleInstance == null)
                {
                    _singleInstance = new StepTipsResource();
                }
                return _singleInstance;
            }
        }

        private StepTipsResource()
        {
            Cached = new Cache();
        }

        Cache Cached
        {
            get;
            set;
        }

        public StepTipsResponseModel BeginLoad(string key, Action<string, StepTipsResponseModel> callback)
        {
            StepTipsResponseModel item = Cached.Get(key);

            if (item == null)
            {
                // Concurrent misses for the same key each start their own load, and the last to
                // finish overwrites the cached entry.
                Task.Factory.StartNew(() =>
                {
                    string itemKey = key;
                    StepTipsResponseModel targetContent = null;
                    var contents = ResourceManager.SingleInstance.GetStepTips(key);
                    if (contents != null)
                    {
                        StepTipsResponseModel tip = contents.Where(m => key.Equals(m.TipsKey)).FirstOrDefault();
                        if (tip != null && !String.IsNullOrEmpty(tip.TipsContent))
                        {
                            try
                            {
                                // The decoded text replaces TipsContent on the object GetStepTips
                                // returned; when decoding throws, the assignment is skipped,
                                // nothing is cached, and the log shows the original encoded text.
                                tip.TipsContent = GlobalFun.DecodeBase64(tip.TipsContent);
                                targetContent = tip;
                                Cached.AddOrUpdateResource(itemKey, targetContent);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogInstance.Error(string.Format("Convert tip content to xaml instance throw excpetion:{0}{1}{2}", tip.TipsContent,Environment.NewLine, ex.ToString()));
                            }
                        }
                    }

                    // Reached both after success and after a decoding failure, with targetContent
                    // left null in the latter case.
                    callback(itemKey, targetContent);
                });
            }
            return item;
        }
    }
}
