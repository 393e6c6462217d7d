using System;
using System.Windows;
using Ixvevo.PelnoRex.UI;
using Ixvevo.PelnoRex.UI.Controls;

namespace ixvevo.SmartCenter.Controls
{
    public class ConsoleWindow : SmartletContent
    {
        public static readonly DependencyProperty LogStringProperty;

        public string LogString
        {
            get { return (string)GetValue(LogStringProperty); }
            set { SetValue(LogStringProperty, value); }
        }

        static ConsoleWindow()
        {
            LogStringProperty = DependencyProperty.Register("LogString", typeof(string), typeof(ConsoleWindow));
            UiResources.ApplyDefaultStyle<ConsoleWindow>();
        }

        /// <summary>
        /// Every instance replaces Console.Out with a writer that is handed the previous
        /// Console.Out. A second window therefore wraps the first one's writer.
        /// </summary>
        public ConsoleWindow()
        {
            var consoleOut = new ConsoleWindowWriter(new ConsoleWindowLogManager(this), Console.Out);
            Console.SetOut(consoleOut);

            Console.WriteLine("ConsoleWindow logging started...");

        }

        public void Log(string log)
        {
            // Marshalled to the application dispatcher so that writes from any thread can append
            // to the dependency property. Appends run in the order they were queued.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                LogString += log;
            }));

        }
    }
}
