/*
 * Exercises the shell's background jobs directly: a folder watcher and a request-file reader that
 * raise events from other threads, a queue processor that retries items, the culture filter for
 * tiles and the saved list of applied update files. Tests that touch real per-machine or per-user
 * folders first note whether each folder existed, so that finally removes only what the test
 * created. Events raised off the test thread are awaited with ManualResetEventSlim for a bounded
 * time, and lists filled from those threads are locked. Private members are reached by reflection
 * where no public entry exists.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using ixvevo.SmartCenter;
using ixvevo.SmartCenter.AmsConfig;
using ixvevo.SmartCenter.Lib;
using IXVEVO.PelnoRex.Library.SCHelpers;
using Xunit;

namespace SmartCenter.Tests
{
    /// <summary>
    /// The shell's core jobs that run without PresentationCore: the update-folder watcher, the
    /// reader of hosted apps' requests, the background queue's retries, the tile filters and the
    /// list of applied update files. The tile settings themselves hold WPF colours, so nothing here
    /// loads an AppManagementSetting.
    /// </summary>
    public class ShellCoreTests
    {
        [Fact]
        public void UpdateFolderWatcherHandsANewTileFileOn()
        {
            // Existence is recorded before the handler is built, because the file below is written
            // without creating UpdateAppSettings. Constructing the handler is therefore relied on
            // to create the folder.
            string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationInfo.directory);
            bool storeExisted = Directory.Exists(store);
            string folder = Path.Combine(store, "UpdateAppSettings");
            bool folderExisted = Directory.Exists(folder);
            string file = Path.Combine(folder, Guid.NewGuid() + ".xml");
            var handler = new UpdateAMSConfigFileHandler();
            var handedOn = new List<string>();
            var arrived = new ManualResetEventSlim();
            // Paths are collected under a lock from the watcher's thread, and the test only
            // requires this file to be among them, not to be the only one.
            handler.OnUpdateAMSConfigFile += path => { lock (handedOn) handedOn.Add(path); arrived.Set(); };
            try
            {
                File.WriteAllText(file, "<AppManagementSetting />");

                Assert.True(arrived.Wait(10000));
                lock (handedOn) Assert.Contains(file, handedOn);
            }
            finally
            {
                // The handler is stopped first, then the file is deleted and only folders that did
                // not exist before are removed.
                handler.Disconnect();
                File.Delete(file);
                if (!folderExisted) Directory.Delete(folder);
                if (!storeExisted) Directory.Delete(store);
            }
        }

        [Fact]
        public void RequestFileOfAHostedAppIsHandedOnAndDeleted()
        {
            string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationInfo.directory);
            bool storeExisted = Directory.Exists(store);
            // The Requests folder is not created here, so the RequestFileHandler constructor is
            // relied on to create it under the per-user store.
            string file = Path.Combine(store, "Requests", Guid.NewGuid() + ".xml");
            var handler = new RequestFileHandler();
            RequestClass received = null;
            var arrived = new ManualResetEventSlim();
            handler.OnRequestReceived += request => { received = request; arrived.Set(); };
            try
            {
                // Written as SmartCenter.Request writes it: a Request in UTF-16.
                using (var writer = new StreamWriter(file, false, Encoding.Unicode))
                {
                    // The handler must parse this UTF-16 Request, raise OnRequestReceived with a
                    // valid RequestClass carrying the same Action, and then delete the file.
                    new XmlSerializer(typeof(Request)).Serialize(writer, new Request { Action = "http://www.example.com/" });
                }

                Assert.True(arrived.Wait(10000));
                Assert.Equal("http://www.example.com/", received.Action);
                Assert.True(received.Valid);
                Assert.False(File.Exists(file));
            }
            finally
            {
                handler.Disconnect();
                File.Delete(file);
                // Deleted recursively, since the Requests folder sits inside the store.
                if (!storeExisted) Directory.Delete(store, true);
            }
        }

        [Fact]
        public void BackgroundProcessorRetriesAnItemAfterTheOthers()
        {
            var processor = new SmartQueueBackgroundProcessor<string>();
            var listFilled = new ManualResetEventSlim();
            var handled = new List<string>();
            var allHandled = new ManualResetEventSlim();
            processor.OnProcessTask += (string item, out bool tryAgain) =>
            {
                // Every call blocks until UpdateList has returned and listFilled is set, so no
                // item is handled while the list is still being handed over.
                listFilled.Wait(5000);
                lock (handled)
                {
                    handled.Add(item);
                    // Only the first handling of "first" asks for a retry. The expected order
                    // first, second, first shows that a retried item goes behind the items already
                    // queued.
                    tryAgain = item == "first" && handled.Count == 1;
                    if (handled.Count == 3) allHandled.Set();
                }
                return true;
            };

            processor.UpdateList(new ObservableCollection<string> { "first", "second" });
            listFilled.Set();

            Assert.True(allHandled.Wait(5000));
            processor.Terminate();
            lock (handled) Assert.Equal(new[] { "first", "second", "first" }, handled);

            // A handler that throws on one item leaves the worker running for the next.
            var afterFailure = new SmartQueueBackgroundProcessor<string>();
            var goodHandled = new ManualResetEventSlim();
            // tryAgain is set false before the throw, so "bad" is not expected back; the test only
            // waits for "good" to be handled after the exception.
            afterFailure.OnProcessTask += (string item, out bool tryAgain) =>
            {
                tryAgain = false;
                if (item == "bad") throw new InvalidOperationException(item);
                goodHandled.Set();
                return true;
            };
            afterFailure.UpdateList(new ObservableCollection<string> { "bad", "good" });
            Assert.True(goodHandled.Wait(5000));
            afterFailure.Terminate();
        }

        [Fact]
        public void TileFilterMatchesLanguageCountryOrBothOfTheUiCulture()
        {
            // CompareFilter is private static, so it is invoked by reflection. It gives null when
            // there is nothing to compare: no filter, or a filter holding only a memory condition.
            MethodInfo compareFilter = typeof(AppConfigDefaultAndUpdateManager).GetMethod("CompareFilter", BindingFlags.NonPublic | BindingFlags.Static);
            Func<AMSFilter, bool?> matches = filter => (bool?)compareFilter.Invoke(null, new object[] { filter });
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            // The UI culture is fixed to fr-CA so that language fr and country ca are known. It is
            // restored in finally because it is state of the whole thread.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-CA");
            try
            {
                Assert.Null(matches(null));
                Assert.Null(matches(new AMSFilter { FilterMemory = "2048" }));
                // The language list is compared without regard to case, so "FR" in "de,FR" matches
                // fr.
                Assert.True(matches(new AMSFilter { FilterLG = "de,FR" }));
                // Language en misses but country ca is in the list, and one matching part is
                // enough.
                Assert.True(matches(new AMSFilter { FilterLG = "en", FilterCtry = "us,ca" }));
                Assert.True(matches(new AMSFilter { FilterLGCtry = "fr-ca" }));
                // All three parts miss, which gives false rather than null.
                Assert.False(matches(new AMSFilter { FilterLG = "en", FilterCtry = "fr", FilterLGCtry = "fr-fr" }));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void UpdateListFileIsReadBackAndAnUnreadableOrDeletedOneReadsAsNone()
        {
            // The folder path comes from a private static field. Any existing list file is saved
            // so that finally can write it back.
            string folder = (string)typeof(AMSUpdateListSerializer).GetField("_amsUpdateListFolderPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string store = Path.GetDirectoryName(folder);
            bool storeExisted = Directory.Exists(store);
            bool folderExisted = Directory.Exists(folder);
            string file = Path.Combine(folder, "updateList.xml");
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                AMSUpdateListSerializer.Serialize(new AMSUpdateList { "tile-a", "tile-b" });
                Assert.Equal(new[] { "tile-a", "tile-b" }, AMSUpdateListSerializer.Deserialize());

                File.WriteAllText(file, "not a list");
                // Text that is not a list deserializes to null instead of throwing, the same as
                // the deleted file below.
                Assert.Null(AMSUpdateListSerializer.Deserialize());

                AMSUpdateListSerializer.DeleteAMSUpdateListFile();
                Assert.False(File.Exists(file));
                Assert.Null(AMSUpdateListSerializer.Deserialize());
            }
            finally
            {
                if (saved != null) File.WriteAllText(file, saved);
                else File.Delete(file);
                if (!folderExisted) Directory.Delete(folder);
                if (!storeExisted) Directory.Delete(store);
            }
        }
    }
}
