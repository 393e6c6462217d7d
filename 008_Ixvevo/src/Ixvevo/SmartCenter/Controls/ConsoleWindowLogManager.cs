namespace ixvevo.SmartCenter.Controls
{
    public class ConsoleWindowLogManager
    {
        readonly ConsoleWindow _consoleWindow;

        /// <summary>
        /// The second argument has no effect; the text is logged as with one argument.
        /// </summary>
        public void LogMessage(string s, object o)
        {
            LogMessage(s);
        }

        public void LogMessage(string s)
        {
            _consoleWindow.Log(s);
        }
        public ConsoleWindowLogManager(ConsoleWindow consoleWindow)
        {
            _consoleWindow = consoleWindow;
        }
    }
}
