using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet {
	/// <summary>
	/// Keeps one named domain per name, shared by every caller asking for that name.
	/// </summary>
	static class ListProcessAppDomains {
        private readonly static TraceSwitch _traceListProcessAppDomains = new TraceSwitch("ListProcessAppDomains", "ListProcessAppDomains tracing", "0");
        static Dictionary<string, AppDomain> _domainList;

        public static AppDomain CreateDomain(string domainAppName, AppDomainSetup ads) {            
            if (_domainList == null) {
                Interlocked.CompareExchange(ref _domainList, new Dictionary<string, AppDomain>(), null);
            }
            lock (_domainList) {
                if (!_domainList.ContainsKey(domainAppName)) {
                    //We need to use overload of AppDomain.CreateDomain which creates the domain with the submitted Evidence - if not defaults to same as current domain.
                    var ad = AppDomain.CreateDomain(domainAppName, null, ads);
                    if (ad != null) {
                        // AppDomain proxies need a null (infinite) lease to stay usable. Any other
                        // result unloads the new domain and returns null.
                        if (ad.InitializeLifetimeService() == null) {
                            _domainList[domainAppName] = ad;
                        }
                        else {
                            AppDomain.Unload(ad);
                            ad = null;
                        }
                    }
                    return ad;                  
                }
                
                return _domainList[domainAppName];
            }
        }

        /// <summary>
        /// Needs CreateDomain to have run first, because locking the still-null dictionary throws.
        /// </summary>
        public static void RemoveDomain(string domainName) {
            lock (_domainList) {
                if (_domainList.ContainsKey(domainName)) {
                    AppDomain ad = _domainList[domainName];
                    if (ad != null) {
                        _domainList.Remove(domainName);
                        AppDomain.Unload(ad);
                    }                    
                }                
            }
        }




	    /// <summary>
	    /// Lists every domain in the process through the COM runtime host. It returns null, not a
	    /// partial list, on any error.
	    /// </summary>
	    public static IList<AppDomain> GetAppDomains()
		{
			IList<AppDomain> list = new List<AppDomain>();

			IntPtr enumHandle = IntPtr.Zero;
			mscoree.CorRuntimeHost host = new mscoree.CorRuntimeHost();
			try
			{
				host.EnumDomains(out enumHandle);

				object domain = null;
				while (true)
				{
					host.NextDomain(enumHandle, out domain);
					if (domain == null) break;
					AppDomain current = (AppDomain)domain;
					list.Add(current);
				}
				return list;
			}
			catch (Exception x)
			{
                if (_traceListProcessAppDomains.TraceError) {
                    Trace.WriteLine("GetAppDomains() error: " + x.ToString());
                }
				return null;
			}
			finally
			{
				// Runs on failure too, so the enumeration handle and COM object are always
				// released.
				host.CloseEnum(enumHandle);
                Marshal.ReleaseComObject(host);
			}
		}
	}
}
