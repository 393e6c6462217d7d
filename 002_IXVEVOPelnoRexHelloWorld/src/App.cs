/*
 * Entry point that creates the application, sets its startup window to Window1.xaml, and then runs
 * the message loop.
 */
#pragma warning disable 1591

namespace IXVEVO.PelnoRex.HelloWorld
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : System.Windows.Application
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            #line 5 "..\..\App.xaml"
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.STAThreadAttribute()]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            // Run blocks until the application shuts down, and InitializeComponent must come
            // before it so that StartupUri is set and Window1 opens.
            app.Run();
        }
    }
}

#pragma warning restore 1591
