using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Ixvevo.PelnoRex.SmartletShared;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Forwards host calls to a tile's add-on library. It derives from MarshalByRefObject so an
    /// add-on in another domain calls back through a proxy.
    /// </summary>
    internal class ControllerImpl : MarshalByRefObject, IController, IControllerExtension
    {
        private readonly TraceSwitch _traceControllerImpl = new TraceSwitch("ControllerImpl", "ControllerImpl tracing", "0");

        private Adaptor _adaptor;

        /// <summary>
        /// A null lease never expires, so proxies held across domains stay valid for the life of
        /// the domain.
        /// </summary>
        public override Object InitializeLifetimeService() {
            return null;
        }

        /// <summary>
        /// Any load or register error is traced and swallowed. The result is then whatever _adaptor
        /// already holds, which is null on a first call, so callers must handle null.
        /// </summary>
        public IAdaptor Register(IMainAppProxy sender, SmartletSetting config)
        {
            try
            {
                IExternalLibrary externLib;
                if (LoadExtension(config, out externLib)) {
                   _adaptor = new Adaptor {ExternLib = externLib, MainApp = sender, Controller = this, Config = config};
                }
            }
            catch (Exception x) {
                if (_traceControllerImpl.TraceError) {
                    Trace.WriteLine(string.Format("Register() error: {0}", x.StackTrace));
                }
            }
            return _adaptor;
        }


        public void Unregister()
        {
            if (_adaptor != null)
            {
                if (_adaptor.ExternLib != null)
                {
                    try {
                        _adaptor.ExternLib.Unregister();
                    }
                    catch (Exception x) { 
                        if (_traceControllerImpl.TraceError) {
                            Trace.WriteLine("Unregister() error: " + x.Message + Environment.NewLine + x.StackTrace);
                        }
                    }
                }
                // Pairs with the Add in LoadExtension. The shared domain is unloaded only when
                // Remove returns 0, so other tiles using the same AppId keep their domain.
                var setting = _adaptor.Config as SmartletSetting;
                if (setting != null && setting.Domain != null) {
                    try {
                        if (SmartletDomainAppReference.Remove(setting.AppId) == 0) {                        
                            ListProcessAppDomains.RemoveDomain(setting.AppId);
                        }                        
                    }
                    catch (Exception x) {
                        if (_traceControllerImpl.TraceError) {
                            Trace.WriteLine("Unregister() error. Unable to unload the domain: " + x.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// cmdArgs is passed by ref so the add-on can replace it. Without an add-on this does
        /// nothing, and its errors are only traced.
        /// </summary>
        public void ExecuteCmd(object sender, ref object cmdArgs)
        {
            if (_adaptor != null && _adaptor.ExternLib != null)
            {
                try {
                    _adaptor.ExternLib.Execute(ref cmdArgs);
                }
                catch (Exception x) {
                    if (_traceControllerImpl.TraceError) {
                        Trace.WriteLine("ExecuteCmd() error: " + x.Message + Environment.NewLine + x.StackTrace);
                    }
                }
            }
        }

        public void SetActiveState(object sender, bool isActive)
        {
            if (_adaptor != null && _adaptor.ExternLib != null)
            {
                try {
                    _adaptor.ExternLib.IsActive = isActive;
                }
                catch (Exception x) {
                    if (_traceControllerImpl.TraceError) {
                        Trace.WriteLine("SetActiveState() error: " + x);
                    }
                }
            }
        }
        
        internal event ControllerImplExecuteEvent OnExecute;



        /// <summary>
        /// Uses the first type carrying an attribute named like ExtensionsEntry. The match is by
        /// simple name, not by type identity. The instance is created in config.Domain when one is
        /// set, otherwise in this domain.
        /// </summary>
        private bool LoadExtension(SmartletSetting config, out IExternalLibrary externLib)
        {
            externLib = null;
            string externalLibrary = config.LibFile;
            if (!string.IsNullOrEmpty(externalLibrary) && File.Exists(externalLibrary)) {
                // Reflection always loads the assembly into this domain, even when the instance is
                // then created in config.Domain.
                Assembly dll = Assembly.LoadFrom(externalLibrary);
                if (dll != null)
                {
                    Type[] assemblyTypes = dll.GetTypes();
                    foreach (Type type in assemblyTypes)
                    {
                        object[] attributes = type.GetCustomAttributes(false);
                        foreach (object att in attributes)
                        {
                            if (string.Compare(att.GetType().Name, typeof (ExtensionsEntry).Name) == 0)
                            {
                                if (config.Domain != null) {
                                    // The result is a proxy into the other domain, created from
                                    // the same file by the type's full name.
                                    externLib = (IExternalLibrary)config.Domain.CreateInstanceFromAndUnwrap(externalLibrary, type.FullName);
                                }
                                else {
                                    externLib = (IExternalLibrary)Activator.CreateInstance(type);
                                }                              
                            }
                            // Checked after each attribute so that the domain count is added once
                            // per created instance.
                            if (externLib != null)
                            {
                                if (config.Domain != null) {  //If it has a new app domain , keep a count of the number of objects from that domain
                                    SmartletDomainAppReference.Add(config.AppId);                                   
                                }
                                ((MarshalByRefObject)externLib).InitializeLifetimeService();
                                break;
                            }
                        }
                        if (externLib != null) break;
                    }
                }
            }
            // The add-on's Register decides success, and an exception from it counts as false.
            if (externLib != null)
            {
                bool success = false;
                try
                {
                    success = externLib.Register(this, config);
                }
                catch (Exception x) {
                    if (_traceControllerImpl.TraceError) {
                        Trace.WriteLine("LoadExtension() error: " + x.Message + Environment.NewLine + x.StackTrace);
                    }
                }
                if (!success && config.Domain != null && SmartletDomainAppReference.Remove(config.AppId) == 0) {
                    ListProcessAppDomains.RemoveDomain(config.AppId);
                }
                return success;
            }
            return false;
        }

        public void ExecuteCmd(string cmdId, object cmdArgs) {
            //since the dependencies rules say that the extlib has to reference the ControllerImpl and not vice versa, we need this helper to call the event.
            if (OnExecute != null) {
                OnExecute(cmdId, cmdArgs);
            }

        }
    }
}
