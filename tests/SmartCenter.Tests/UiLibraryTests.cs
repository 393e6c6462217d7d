/*
 * Tests the control library through the ui extern alias, with its per-user folder pointed at a
 * temp directory through XDG_DATA_HOME set in the static constructor. It covers registering a
 * smartlet as a settings file plus the resource file it names, and resolving paths against a root
 * under each return type. It also covers writing message responses only inside the app's own
 * folder, producing Gregorian date text under another culture, and looking up categories by name.
 * Every file the tests write goes under that temp folder.
 */
extern alias ui;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using Ixvevo.PelnoRex.SmartletShared;
using Ixvevo.PelnoRex.UI.Model.Messages;
using Xunit;
using DateTimeHelper = ui::Ixvevo.PelnoRex.UI.Utility.DateTimeHelper;
using EmbeddedFileHelper = ui::Ixvevo.PelnoRex.UI.Utility.EmbeddedFileHelper;
using ExternalResource = ui::Ixvevo.PelnoRex.SmartletShared.ExternalResource;
using MessageResponseManager = ui::Ixvevo.PelnoRex.UI.Model.Messages.MessageResponseManager;
using SmartletCategory = ui::Ixvevo.PelnoRex.UI.Model.SmartletCategory;
using SmartletSetting = ui::Ixvevo.PelnoRex.UI.Controls.MediaSmartlet.SmartletSetting;
using TsUtility = ui::Ixvevo.PelnoRex.SmartletShared.TsUtility;
using XamlElement = ui::Ixvevo.PelnoRex.SmartletShared.XamlElement;

namespace SmartCenter.Tests
{
    /// <summary>
    /// The parts of the control library that run without PresentationCore: smartlet and response
    /// files, path rules, the calendar's date formats and categories. The
    /// library's per-user folder is moved under the temp folder (Mono reads XDG_DATA_HOME).
    /// </summary>
    public class UiLibraryTests
    {
        /// <summary>
        /// The root for every per-user file the library writes during these tests, and for the
        /// test's own files.
        /// </summary>
        static readonly string DataHome = Path.Combine(Path.GetTempPath(), "SmartCenter.Tests.UiLibrary");

        static UiLibraryTests()
        {
            // Set in the static constructor so it takes effect before any test body asks the
            // library for its per-user folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        }

        [Fact]
        public void RegisteredSmartletIsASettingsFileWithItsResources()
        {
            // The settings carry a screen location, one action and a list of files to delete, and
            // each is checked after a round trip through the written file.
            var config = new SmartletSetting
            {
                AppId = "D4AADD68-05A4-48A3-BE7B-A726B28CDCCD",
                Category = "Graffiti",
                ScreenLocation = new Point(120, 340),
                Actions = new TsActions { new TsAction { Task = TsTask.Resize, Type = ActionType.TemporaryMode } },
                DeleteFiles = new List<string> { "a.png", "a.ink" }
            };
            var resources = new ExternalResource
            {
                new XamlElement("Strategy", "ImageFile", "/tmp/a.png"),
                new XamlElement("Strategy", "StrokesFile", "/tmp/a.ink")
            };

            // RegisterSmartlet gives the path of a .smartlet settings file; the resources go to a
            // separate file whose path is stored in the settings' ResFile.
            string smartletFile = TsUtility.RegisterSmartlet(config, resources);

            Assert.Equal(".smartlet", Path.GetExtension(smartletFile));
            Assert.False(File.Exists(smartletFile + "x"));
            SmartletSetting read;
            using (var reader = File.OpenText(smartletFile))
            {
                read = (SmartletSetting)new XmlSerializer(typeof(SmartletSetting)).Deserialize(reader);
            }
            Assert.Equal(config.AppId, read.AppId);
            Assert.Equal(new Point(120, 340), read.ScreenLocation);
            Assert.Equal(TsTask.Resize, Assert.Single(read.Actions).Task);
            Assert.Equal(new[] { "a.png", "a.ink" }, read.DeleteFiles);

            // Resources are looked up by name, which gives the first entry with that name
            // (Strategy gives ImageFile) or null for an unknown name, and also by index, with
            // values read back as Uri. Loading a file that does not exist gives null rather than
            // an exception.
            ExternalResource loaded = ExternalResource.Load(read.ResFile);
            Assert.Equal(2, loaded.Count);
            Assert.Equal("ImageFile", loaded["Strategy"].Property);
            Assert.Equal("/tmp/a.ink", Assert.IsType<Uri>(loaded[1].Value).OriginalString);
            Assert.Null(loaded["Other"]);
            Assert.Null(ExternalResource.Load(Path.Combine(DataHome, "missing.res")));

            // The helper that writes the graffiti template out copies an embedded file byte for byte.
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            string written = Path.Combine(DataHome, "written.png");
            // The stream is copied to the named file, whose bytes must then equal the source array
            // exactly.
            EmbeddedFileHelper.WriteStreamToFile(new MemoryStream(png), written);
            Assert.Equal(png, File.ReadAllBytes(written));
        }

        [Fact]
        public void PathsResolveAgainstTheRootAndDiskLookupsGiveEmptyForMissingFiles()
        {
            string root = Path.Combine(DataHome, "root");
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "sub", "there.xml"), "<x/>");

            // ReturnType picks what is checked on disk. FileName needs the file to exist and gives
            // empty otherwise, and File gives the joined path regardless. DirectoryName gives the
            // containing folder only if that folder exists, and FileOrDirectory accepts either
            // kind. Legacy passes null through and gives empty for a name holding a NUL character.
            Assert.Equal(Path.Combine(root, "sub", "there.xml"), TsUtility.ConvertToFullPath(root, Path.Combine("sub", "there.xml"), ReturnType.FileName));
            // A path that is already rooted comes back unchanged, and the root given is ignored.
            Assert.Equal(Path.Combine(root, "sub", "there.xml"), TsUtility.ConvertToFullPath("/elsewhere", Path.Combine(root, "sub", "there.xml"), ReturnType.SmartletFilePath));
            Assert.Equal(string.Empty, TsUtility.ConvertToFullPath(root, "gone.xml", ReturnType.FileName));
            Assert.Equal(Path.Combine(root, "gone.ink"), TsUtility.ConvertToFullPath(root, "gone.ink", ReturnType.File));
            Assert.Equal(Path.Combine(root, "sub"), TsUtility.ConvertToFullPath(root, Path.Combine("sub", "gone.png"), ReturnType.DirectoryName));
            Assert.Equal(string.Empty, TsUtility.ConvertToFullPath(root, Path.Combine("nosub", "gone.png"), ReturnType.DirectoryName));
            Assert.Equal(Path.Combine(root, "sub"), TsUtility.ConvertToFullPath(root, "sub", ReturnType.FileOrDirectory));
            Assert.Equal(string.Empty, TsUtility.ConvertToFullPath(root, "nosub", ReturnType.FileOrDirectory));
            Assert.Null(TsUtility.ConvertToFullPath(root, null, ReturnType.Legacy));
            Assert.Equal(string.Empty, TsUtility.ConvertToFullPath(root, "bad\0name", ReturnType.Legacy));
        }

        [Fact]
        public void ResponseIsWrittenUnderItsAppFolderOnly()
        {
            string messages = Path.Combine(DataHome, ixvevo.SmartCenter.Lib.ApplicationInfo.directory, "Messages");
            string appId = Guid.NewGuid().ToString();

            // Three responses are written, and only the first, with a plain app id, must produce a
            // file in this app's folder. The null id and the id climbing out with ".." are checked
            // only not to add files there, and in the second case not to create a sibling
            // "escaped" folder.
            MessageResponseManager.OnWritingMessage(new TsAction { AppId = appId, Task = TsTask.Launch, Response = UserResponse.UserLaunched });
            MessageResponseManager.OnWritingMessage(new TsAction { AppId = null, Task = TsTask.Launch });
            MessageResponseManager.OnWritingMessage(new TsAction { AppId = ".." + Path.DirectorySeparatorChar + "escaped", Task = TsTask.Launch });

            string response = Assert.Single(Directory.GetFiles(Path.Combine(messages, appId)));
            Assert.Equal(".xml", Path.GetExtension(response));
            TsAction written;
            using (var reader = File.OpenText(response))
            {
                written = (TsAction)new XmlSerializer(typeof(TsAction)).Deserialize(reader);
            }
            Assert.Equal(UserResponse.UserLaunched, written.Response);
            // The ".." id would resolve to an "escaped" folder beside Messages, and that folder
            // must not exist.
            Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(messages), "escaped")));
        }

        [Fact]
        public void CalendarTextUsesTheGregorianCalendarWhateverTheCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under en-US the day names shrink to their first letter, so T and S each appear
                // twice; a null date formats as an empty string.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Assert.Equal(new[] { "S", "M", "T", "W", "T", "F", "S" }, DateTimeHelper.SingleCharacterDayNames());
                Assert.Equal(string.Empty, DateTimeHelper.ToYearMonthPatternString(null));

                // th-TH uses the Thai Buddhist calendar by default, which would number 2024
                // differently, so the helper's format must carry a GregorianCalendar and keep the
                // year 2024.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
                Assert.IsType<GregorianCalendar>(DateTimeHelper.GetCurrentDateFormat().Calendar);
                Assert.Contains("2024", DateTimeHelper.ToYearMonthPatternString(new DateTime(2024, 5, 1)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void CategoriesReadFromFilesAreTheKnownOnes()
        {
            // Lookup ignores case and gives back one shared instance per name, so Same holds.
            // Weather is its own category, distinct from Other, and its Name keeps its usual
            // casing whatever case was read.
            Assert.Same(SmartletCategory.Graffiti, SmartletCategory.FromString("graffiti"));
            Assert.Same(SmartletCategory.FromString("Weather"), SmartletCategory.FromString("WEATHER"));
            Assert.NotSame(SmartletCategory.Other, SmartletCategory.FromString("Weather"));
            Assert.Equal("Weather", SmartletCategory.FromString("weather").Name);
        }
    }
}
