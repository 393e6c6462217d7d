/*
 * The part of AppManagementSetting that hosts and starts the application itself: the icon, the
 * InfoViewControl and its data template, window placement and priority. It needs version B's
 * InfoViewBaseControl and application class, so it stays out of the build (README); the built part
 * calls CloseApplication and DetermineDataTemplate only through partial declarations.
 */
using System;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows;
using System.Xml.Serialization;
using ixvevo.SmartCenter.InfoViews;
using ixvevo.SmartCenter.Lib;
using ixvevo.SmartCenter.Net;
using ixvevo.SmartCenter.Win32;

namespace ixvevo.SmartCenter.AmsConfig
{
    public partial class AppManagementSetting
    {
        /// <summary>
        /// Level "0" keeps this switch off unless configured; it gates the trace line in
        /// AsyncUpdateWindowSizeAndPos.
        /// </summary>
        static readonly TraceSwitch traceWin32 = new TraceSwitch("Win32", "Win32 calls tracing", "0");

        [XmlIgnore]
        public BitmapSource Icon
        {
            // Loads lazily and caches the first image found, so the sources are tried only until
            // one succeeds or IconName is reassigned.
            get
            {
                try
                {
                    if (icon != null)
                    {
                        return icon;
                    }

                    // When IconName is not the empty string, it is tried as an internal PNG
                    // resource name and then as an image file path, before the executable at the
                    // expanded AppPath is tried.
                    if (IconName != "")
                    {
                        //try to load icon from internal png resource
                        icon = IconLoader.LoadInternalPngIcon( IconName );

                        if ( icon != null)
                        {
                            return icon;
                        }

                        //try to load icon from file
                        icon = IconLoader.LoadImageFromFile(IconName);
                        if (icon != null)
                        {
                            return icon;
                        }
                    }

                    //try to load icon from executable
                    icon = IconLoader.LoadIconFromExe(AppPath); 
                    if (icon != null)
                    {
                        return icon;
                    }
                    // Reached only when every source returned null; the internal PNG named
                    // custom_nr becomes the cached icon.
                    icon = IconLoader.LoadInternalPngIcon("custom_nr");

                }
                catch
                {
                    //no exception handling - since error should be displayed in Diagnostics only..
                }

                // Any exception from a loader is swallowed, so the result is whatever icon held at
                // that point, which can be null.
                return icon;
            }
           
        }

        [XmlIgnore]
        public BitmapSource InfoviewBitmapSource
        {
            get
            {
                // Null without a control; writes are dropped until InitializeInfoView has created
                // one.
                if (InfoViewControl == null)
                {
                    return null;
                }
                else
                {
                    return InfoViewControl.InfoviewBitmapSource;
                }
            }
            set
            {
                if (InfoViewControl != null)
                {
                    InfoViewControl.InfoviewBitmapSource = value;
                }
            }
            
        }


        /// <summary>
        /// Assigned only by InitializeInfoView, and it stays set after UninitializeInfoView.
        /// </summary>
        [XmlIgnore]
        public InfoViewBaseControl InfoViewControl { get; private set; }


        [XmlIgnore]
        public IntPtr WindowHandle
        {
            get 
            {
                // IntPtr.Zero while no control exists, which MoveAppWindowOffscreen treats as no
                // window.
                if (InfoViewControl == null)
                {
                    return IntPtr.Zero;
                }
                return InfoViewControl.MainWindowHandle;
            }
                
        }

        [XmlIgnore]
        public string CurrentDataTemplate
        {
            get
            {
                // Computed on first read. The result can still be empty when the computed template
                // is InvisibleTemplate or the mode is NONE.
                if (String.IsNullOrEmpty(_currentDataTemplate))
                {
                    DetermineDataTemplate();
                }
                return _currentDataTemplate;
            }
            set
            {
                _currentDataTemplate = value;
                NotifyPropertyChanged("CurrentDataTemplate", _currentDataTemplate);
            }
        }

        /// <summary>
        /// Public field, so writing it directly skips the notification that the CurrentDataTemplate
        /// setter raises.
        /// </summary>
        [XmlIgnore]
        public string _currentDataTemplate = String.Empty;

        /// <summary>
        /// Requires InitializeInfoView to have created the control; otherwise this throws
        /// NullReferenceException.
        /// </summary>
        public BitmapSource CreateInfoviewBitmapImage()
        {
            return InfoViewControl.CreateInfoviewBitmapSource();
        }

        #region INITIALIZE Methods
        /// <summary>
        /// Creates and wires a control only once. Returns true only on the call that created it,
        /// and false when a control already exists or AmsType has no matching case.
        /// </summary>
        public bool InitializeInfoView()
        {
            bool bInfoviewControlCreated = false;
            if (InfoViewControl == null)
            {
                switch (AmsType)
                {
                    case AppType.InfoView:
                    case AppType.ShortcutToWeb:
                    case AppType.ShortcutToRss:
                        // Section is read once here: Free gives a FreeInfoviewControl, and any
                        // other section a DWMInfoviewControl.
                        if (Section == InfoViewSection.Free)
                        {
                            InfoViewControl = new FreeInfoviewControl();
                        }
                        else
                        {
                            InfoViewControl = new DWMInfoviewControl();
                        }
                        bInfoviewControlCreated = true;
                        break;

                    case AppType.ShortcutToExe:
                        InfoViewControl = new ShortCutInfoviewControl();
                        bInfoviewControlCreated = true;
                        break;
                }

                if (bInfoviewControlCreated)
                {
                    // The back-reference and event subscription are set before Initialize, so
                    // events raised during initialization already reach this entry. A control
                    // whose Ams is already set is kept, but it is not wired or initialized.
                    if (InfoViewControl != null && InfoViewControl.Ams == null)
                    {
                        this.InfoViewControl.Ams = this;
                        this.InfoViewControl.InfoviewControlEvents += new EventHandler<InfoviewEventHandler>(InfoViewControl_InfoviewControlEvents);
                        this.InfoViewControl.Initialize();
                    }
                }
            }
            return bInfoviewControlCreated;
        }

        static readonly TraceSwitch traceDataTemplate = new TraceSwitch("DataTemplate", "DataTemplate switch calls tracing", "0");

        /// <summary>
        /// Maps visibility, section and the application's operation mode to a template name. For
        /// example, visible in Top under CLASSIC yields "ClassicTemplate", and visible in Off
        /// yields "SmallStaticTemplate".
        /// </summary>
        public void DetermineDataTemplate()
        {
            if (traceDataTemplate.TraceInfo)
            {
                Trace.WriteLine(String.Format("DetermineDataTemplate"));
            }

            // Kept for a visible entry in any other section, or when the running application is
            // not a SmartCenterApp.
            string newContentType = "InvisibleTemplate";

            if (IsVisible)
            {
                if (Section == InfoViewSection.Top)
                {
                    SmartCenterApp sca = Application.Current as SmartCenterApp;
                    if (sca != null)
                    {
                        switch (sca.CurrentOperationMode)
                        {
                            // NONE and unknown modes give an empty name, which also clears a
                            // template set earlier.
                            case SmartCenterApp.OperationMode.NONE:
                                newContentType = String.Empty;
                                break;
                            case SmartCenterApp.OperationMode.BASIC:
                                newContentType = "BasicTemplate";
                                break;
                            case SmartCenterApp.OperationMode.CLASSIC:
                                newContentType = "ClassicTemplate";
                                break;
                            case SmartCenterApp.OperationMode.ULTIMATE:
                                newContentType = "LiveTemplate";
                                break;
                            default:
                                newContentType = String.Empty;
                                break;
                        }
                    }
                }
                else if (Section == InfoViewSection.Off)
                {
                    newContentType = "SmallStaticTemplate";
                }
            }
            else
            {
                newContentType = "InvisibleTemplate";
            }


            // InvisibleTemplate is never stored, so hiding an entry leaves the previous template
            // in place; only a real change notifies.
            if ((_currentDataTemplate != newContentType) && (String.Compare(newContentType, "InvisibleTemplate", true) != 0))
            {
                CurrentDataTemplate = newContentType;
            }
        }

        /// <summary>
        /// Every control event is relayed as a PropertyChanged under the same name; a "Process"
        /// event, in any letter case, is first checked for an exit.
        /// </summary>
        void InfoViewControl_InfoviewControlEvents(object sender, InfoviewEventHandler e)
        {
            if (String.Compare(e.Property, "Process", true) == 0)
            {
                // App exit detected...
                Process process = e.objectValue as Process;
                if (process != null)
                {
                    bool exited = true;
                    try
                    {
                        // If HasExited throws, exited stays true and the process is treated as
                        // gone.
                        exited = process.HasExited;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (exited)
                        {
                            // if app was terminated externally, change status.
                            SmartCenterApp sca = Application.Current as SmartCenterApp;

                            // Only a hosted app in the Top section loses RuntimeVisible, and only
                            // while the application is not closing. IsVisible and the saved
                            // settings stay as they are.
                            if (sca != null && !sca.SmartCenterClosing && AmsType != AppType.ShortcutToExe && Section == InfoViewSection.Top)
                            {
                                RuntimeVisible = false;
                            }
                        }
                    }
                }
            }

            NotifyPropertyChanged(e.Property, e.objectValue);
        }
        public void UninitializeInfoView()
        {
            if (InfoViewControl != null)
            {
                // A new delegate for the same method and target removes the earlier subscription,
                // since delegates compare by target and method.
                this.InfoViewControl.InfoviewControlEvents -= new EventHandler<InfoviewEventHandler>(InfoViewControl_InfoviewControlEvents);
            }
        }
        #endregion
        #region PRECONTROL AppManagementSetting share functionality

        public bool StartApplication()
        {
            // False when no control exists; otherwise the control's own result.
            return (InfoViewControl != null && InfoViewControl.StartApplication());
        }



        public void MoveAppWindowOffscreen()
        {    
            // Applies only to hosted apps with a window. The current rectangle is read first, so a
            // window whose left and top already equal SmartCenterApp.OffScreenPos is not moved
            // again.
            if (WindowHandle != IntPtr.Zero && IsHostedApp )
            {
                Win32.Win32.RECT rc;
                Win32.Win32.GetWindowRect(WindowHandle, out rc);
                if( rc.Left != SmartCenterApp.OffScreenPos || rc.Top != SmartCenterApp.OffScreenPos )
                    UpdateWindowSizeAndPos(SmartCenterApp.OffScreenPos, SmartCenterApp.OffScreenPos, 0, 0,
                        85u);
            }
        }



        public void CloseApplication(bool bForce)
        {
            if (InfoViewControl != null)
            {
                // A non-forced close does nothing when Jason is 13. The IsVisible setter passes
                // force, while a change of Section does not.
                if( bForce == false && Jason == 13 )
                {
                    return;
                }
                InfoViewControl.CloseApplication();
            }
        }

        /// <summary>
        /// Updates the size and position of the application window.
        /// </summary>
        public void UpdateDWMSizeAndPos(IntPtr parentWindowHandle, double dleft, double dtop, double dwidth, double dheight)
        {
            // Casting truncates toward zero, so 10.9 becomes 10 and -3.7 becomes -3; the alpha
            // passed is always 255.
            int left = (int)dleft;
            int top = (int)dtop;
            int width = (int)dwidth;
            int height = (int)dheight;
            int alpha = 255;

            if (InfoViewControl != null)
            {
                this.InfoViewControl.ShowType2Window(parentWindowHandle, left, top, width, height, alpha);
            }
        }

        public void RemoveDWMWindow()
        {
            // Does nothing without a control.
            if (this.InfoViewControl != null)
            {
                this.InfoViewControl.RemoveType2Window();
            }
        }

        public void UpdateWindowSizeAndPos(double dleft, double dtop, double dwidth, double dheight, uint flag)
        {
            int left = (int)dleft;
            int top = (int)dtop;
            int width = (int)dwidth;
            int height = (int)dheight;

            if (InfoViewControl != null)
            {
                // Uses the same truncation. The control always gets IntPtr 1 as the first
                // argument, and the caller's flags with the 4 bit added.
                InfoViewControl.SetWindowPosAndSize(new IntPtr(1), left, top, width, height, flag | 4u);  
            }
        }
        #endregion

        #region STATIC PRECONTROL

        /// <summary>
        /// Needs no control and positions any window handle. SetWindowPos runs on a thread-pool
        /// thread, so the caller does not wait, and the coordinates are truncated inside the
        /// delegate.
        /// </summary>
        public static void AsyncUpdateWindowSizeAndPos(IntPtr handle, IntPtr handleToInsertAfter, double left, double top, double width, double height, uint flags)
        {
            if( traceWin32.TraceInfo)
                Trace.WriteLine(String.Format("AppManagementSetting AsyncUpdateWindowSizeAndPos() handle {0} after {1} left {2} top {3} width {4} height {5} flags {6}", handle, handleToInsertAfter, left, top, width, height, flags));

            AsyncMethod asyncMethod = new AsyncMethod(delegate
            {
                Win32.Win32.SetWindowPos(handle, handleToInsertAfter, (int)left, (int)top, (int)width, (int)height, flags);
            });
            // The delegate itself is passed as state so that AsyncCallback can end the call on it.
            asyncMethod.BeginInvoke(AsyncCallback, asyncMethod);
        }

        public static void AsyncCallback(IAsyncResult ar)
        {
            // The state must be the AsyncMethod that began the call, or this cast throws.
            AsyncMethod asyncMethod = (AsyncMethod)ar.AsyncState;
            asyncMethod.EndInvoke(ar); // Calls wait until completed...
        }
        #endregion

        /// <summary>
        /// Passes straight through, so it throws NullReferenceException before InitializeInfoView
        /// has created a control.
        /// </summary>
        public void SetPriorityClass(uint priorityClass)
        {
            InfoViewControl.SetPriorityClass(priorityClass);
        }
    }
}
