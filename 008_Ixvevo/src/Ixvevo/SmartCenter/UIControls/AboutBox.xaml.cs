using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace ixvevo.SmartCenter.UIControls
{
    /// <summary>
    /// AboutBox
    /// </summary>
    public partial class AboutBox : UserControl
    {
        public AboutBox()
        {
            this.InitializeComponent();

            // get version
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            string path = Assembly.GetExecutingAssembly().Location;
            string directoryName = System.IO.Path.GetDirectoryName(path);
            string file = System.IO.Path.Combine(directoryName, "Build.txt");
            string build = string.Empty;
            // If the file is missing, only the version is shown.
            if (File.Exists(file))
            {
                using (TextReader reader = new StreamReader(file))
                {
                    build = reader.ReadLine();
                }
                textBlockVersion.Text = string.Format("{0} ({1})", assemblyName.Version.ToString(), build);
            }
            else
            {
                textBlockVersion.Text = string.Format("{0}", assemblyName.Version.ToString());
            }
        }
    }
}
