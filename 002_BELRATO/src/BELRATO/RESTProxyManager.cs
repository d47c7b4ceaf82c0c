/*
 * Pools native REST proxies so requests reuse them instead of creating one each time. GetProxy
 * hands out an idle proxy or creates and records a new one, ReleaseProxy resets it and marks it
 * idle, and Terminate disposes every proxy created. One lock guards both lists; the singleton is
 * created lazily under its own lock.
 */
using System.Collections.Generic;

namespace BCAPI
{
    internal class RESTProxyManager
    {
        private readonly object mProxiesLock = new object();
        /// <summary>
        /// Every proxy ever created, including those currently lent out; mAvailableProxies holds
        /// the idle ones.
        /// </summary>
        private List<BCAPIRESTDotnetProxy> mProxies;
        private List<BCAPIRESTDotnetProxy> mAvailableProxies;
        private static RESTProxyManager sInstance = null;
        private static readonly object sInstanceLock = new object();

        public BCAPIRESTDotnetProxy GetProxy()
        {
            BCAPIRESTDotnetProxy proxy = null;
            lock (mProxiesLock)
            {
                if (mAvailableProxies.Count > 0)
                {
                    int index = 0;
                    proxy = mAvailableProxies[index];
                    mAvailableProxies.RemoveAt(index);
                }
                else
                {
                    proxy = new BCAPIRESTDotnetProxy();
                    mProxies.Add(proxy);
                }
            }

            return proxy;
        }

        public void ReleaseProxy(BCAPIRESTDotnetProxy proxy)
        {
            lock (mProxiesLock)
            {
                // Reset() clears only URL and method; the other settings stay until the next
                // Reset(url, method).
                proxy.Reset();
                mAvailableProxies.Add(proxy);
            }
        }

        /// <summary>
        /// Disposes lent-out proxies as well as idle ones.
        /// </summary>
        public void Terminate()
        {
            lock (mProxiesLock)
            {
                foreach (BCAPIRESTDotnetProxy proxy in mProxies)
                {
                    proxy.Dispose();
                }

                mAvailableProxies.Clear();
                mProxies.Clear();
            }
        }

        public static RESTProxyManager instance
        {
            get
            {
                lock (sInstanceLock)
                {
                    if (sInstance == null)
                        sInstance = new RESTProxyManager();
                }

                return sInstance;
            }
        }

        private RESTProxyManager()
        {
            mProxies = new List<BCAPIRESTDotnetProxy>();
            mAvailableProxies = new List<BCAPIRESTDotnetProxy>();
        }
    }
}
