using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using IXVEVO.PelnoRex.Library.SCHelpers;

namespace ixvevo.SmartCenter.Lib
{
    /// <summary>
    /// Watches the Requests folder under LocalApplicationData, where hosted applications write one
    /// Request file for each SmartCenter.Request call, and hands each request on; a file that has
    /// been read is deleted.
    /// </summary>
    public class RequestFileHandler
    {
        /// <summary>
        /// How often, and how far apart in milliseconds, a file still held open by its writer is
        /// tried again.
        /// </summary>
        private const int ReadAttempts = 10;
        private const int ReadRetryDelay = 100;

        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(Request));
        private readonly FileSystemWatcher _watcher;

        /// <summary>
        /// Raised on the watcher's thread for each request read.
        /// </summary>
        public event RequestReceivedDelegate OnRequestReceived;

        public RequestFileHandler()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationInfo.directory, "Requests");
            Directory.CreateDirectory(folder);
            _watcher = new FileSystemWatcher(folder, "*.xml");
            _watcher.NotifyFilter = NotifyFilters.LastWrite;
            _watcher.Changed += new FileSystemEventHandler(_watcher_Changed);
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Stops watching.
        /// </summary>
        public void Disconnect()
        {
            _watcher.Dispose();
        }

        /// <summary>
        /// One save can raise several events: the lock lets one of them read and delete the file,
        /// and the others then find it gone.
        /// </summary>
        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            Request request = null;
            lock (_serializer)
            {
                for (int attempt = 1; request == null && attempt <= ReadAttempts; attempt++)
                {
                    try
                    {
                        using (FileStream stream = new FileStream(e.FullPath, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            request = (Request)_serializer.Deserialize(stream);
                        }
                        File.Delete(e.FullPath);
                    }
                    catch (FileNotFoundException)
                    {
                        return;
                    }
                    catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
                    {
                        // Still being written: the writer holds it open or has not finished it.
                        Thread.Sleep(ReadRetryDelay);
                    }
                }
            }
            if (request != null && OnRequestReceived != null)
            {
                OnRequestReceived(new RequestClass { Action = request.Action, Valid = true });
            }
        }
    }
}
