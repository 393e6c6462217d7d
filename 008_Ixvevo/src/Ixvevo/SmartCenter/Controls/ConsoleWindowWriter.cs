using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Reflection;


namespace ixvevo.SmartCenter.Controls
{
    /// <summary>
    /// Forwards every write to the writer it replaces, then mirrors the same text with a caller
    /// header into the console window log. Each call becomes its own log entry, so text written one
    /// char at a time gives one entry per char.
    /// </summary>
    public class ConsoleWindowWriter : TextWriter
    {

        private readonly ConsoleWindowLogManager _consoleWindowLogManager;
        private readonly TextWriter _priorWriter;

        private static string LogMessagePrefix
        {
            get
            {
                // Rebuilt on every access, so each write walks the stack once. Frame 0 is this
                // getter and frame 1 the Write override, so skipping 4 names the method three
                // calls above the override. Adding or removing any call on that path shifts which
                // method is reported.
                StringBuilder sb = new StringBuilder();
                // bounces up logging stack
                StackFrame frame = new StackFrame(4, true);
                // Example: at 14:05:09.123 on thread 7, called from App.Main.Run, this gives
                // "02:05:09:123[~7]: App.Main.Run: " then a line break and a tab, so the text
                // starts indented on the next line. "hh" is the 12-hour clock with no AM/PM
                // marker.
                sb.AppendFormat("{0}[~{1}]: {2}.{3}: {4}\t",
                    DateTime.Now.ToString("hh:mm:ss:fff"),
                    Thread.CurrentThread.ManagedThreadId,
                    frame.GetMethod().ReflectedType.FullName,
                    frame.GetMethod().Name,
                    Environment.NewLine);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Reports the console's output encoding, not the prior writer's.
        /// </summary>
        public override Encoding Encoding
        {
            get { return Console.OutputEncoding; }
        }

        public ConsoleWindowWriter(ConsoleWindowLogManager consoleWindowLogManager, TextWriter priorWriter)
        {
            _consoleWindowLogManager = consoleWindowLogManager;
            _priorWriter = priorWriter;
        }

        public override void Write(char value)
        {
            // The prior writer goes first. If it throws, for example on a bad index or count,
            // nothing is mirrored. If mirroring throws, the original output already has the text.
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }

        public override void Write(char[] buffer)
        {
            _priorWriter.Write(buffer);
            // This overload uses the one-argument LogMessage; the manager logs it the same way as
            // the rest.
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + new string(buffer));
        }


        public override void Write(char[] buffer, int index, int count)
        {
            _priorWriter.Write(buffer, index, count);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + new string(buffer, index, count));
        }


        public override void Write(bool value)
        {
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void Write(int value)
        {
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void Write(uint value)
        {
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void Write(long value)
        {
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void Write(ulong value)
        {
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void Write(float value)
        {
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void Write(double value)
        {
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug);
        }

        public override void Write(decimal value)
        {
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void Write(string value)
        {
            _priorWriter.Write(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void Write(object value)
        {
            _priorWriter.Write(value);
            // A null value concatenates as empty text, so only the header is logged.
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }

        public override void Write(string format, object arg0)
        {
            _priorWriter.Write(format, arg0);
            // The header becomes part of the format string, so it must stay free of { and }. A
            // brace there would make string.Format throw or misplace the arguments.
            _consoleWindowLogManager.LogMessage(string.Format(LogMessagePrefix + format, arg0), LogManagerMode.Debug); 
        }


        public override void Write(string format, object arg0, object arg1)
        {
            _priorWriter.Write(format, arg0, arg1);
            _consoleWindowLogManager.LogMessage(string.Format(LogMessagePrefix + format, arg0, arg1), LogManagerMode.Debug); 
        }


        public override void Write(string format, object arg0, object arg1, object arg2)
        {
            _priorWriter.Write(format, arg0, arg1, arg2);
            _consoleWindowLogManager.LogMessage(string.Format(LogMessagePrefix + format, arg0, arg1, arg2), LogManagerMode.Debug); 
        }


        public override void Write(string format, params object[] arg)
        {
            _priorWriter.Write(format, arg);
            _consoleWindowLogManager.LogMessage(string.Format(LogMessagePrefix + format, arg), LogManagerMode.Debug); 
        }


        public override void WriteLine()
        {
            _priorWriter.WriteLine();
            // A bare line break is mirrored without a header, so blank lines carry no caller line.
            _consoleWindowLogManager.LogMessage(Environment.NewLine, LogManagerMode.Debug);
        }


        public override void WriteLine(char value)
        {
            _priorWriter.WriteLine(value);
            // The mirrored text gets no line terminator, so WriteLine(x) logs exactly what
            // Write(x) logs. Only the break inside the header separates entries.
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void WriteLine(char[] buffer)
        {
            _priorWriter.WriteLine(buffer);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + new string(buffer), LogManagerMode.Debug); 
        }


        public override void WriteLine(char[] buffer, int index, int count)
        {
            _priorWriter.WriteLine(buffer, index, count);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + new string(buffer, index, count), LogManagerMode.Debug); ;
        }


        public override void WriteLine(bool value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); ;
        }


        public override void WriteLine(int value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void WriteLine(uint value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void WriteLine(long value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void WriteLine(ulong value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void WriteLine(float value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void WriteLine(decimal value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void WriteLine(double value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug);
        }


        public override void WriteLine(string value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug);
        }


        public override void WriteLine(object value)
        {
            _priorWriter.WriteLine(value);
            _consoleWindowLogManager.LogMessage(LogMessagePrefix + value, LogManagerMode.Debug); 
        }


        public override void WriteLine(string format, object arg0)
        {
            _priorWriter.WriteLine(format, arg0);
            _consoleWindowLogManager.LogMessage(string.Format(LogMessagePrefix + format, arg0), LogManagerMode.Debug); 
        }

        public override void WriteLine(string format, object arg0, object arg1)
        {
            _priorWriter.WriteLine(format, arg0, arg1);
            _consoleWindowLogManager.LogMessage(string.Format(LogMessagePrefix + format, arg0, arg1), LogManagerMode.Debug); 
        }

        public override void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            _priorWriter.WriteLine(format, arg0, arg1, arg2);
            _consoleWindowLogManager.LogMessage(string.Format(LogMessagePrefix + format, arg0, arg1, arg2), LogManagerMode.Debug); 
        }

        public override void WriteLine(string format, params object[] arg)
        {
            _priorWriter.WriteLine(format, arg);
            _consoleWindowLogManager.LogMessage(string.Format(LogMessagePrefix + format, arg), LogManagerMode.Debug); 
        }
    }
}
