/*
 * Tests the settings base class through SampleSettings, where each setting object backs two
 * properties. The capitalized persistent one holds the stored or typed text, and the lowercase
 * validated one holds the parsed value. Values go through save to a file and load back into a
 * dictionary that init applies. Load must return an empty dictionary for a missing file, an
 * unreadable one, or one holding a type no setting is saved as. Bad typed text must leave the
 * default in place while hasError and GetErrors report it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.Settings;
using LorvedorTofApiExt.Classes;
using Xunit;

namespace Lorvedor.Tests
{
    /// <summary>
    /// Settings declared the way CyveTroSettings and the plugin settings declare theirs.
    /// </summary>
    public class SampleSettings : Settings.Settings
    {
        public SampleSettings() { collectProperties(); }

        /// <summary>
        /// Plain value with no text form; default 420.
        /// </summary>
        protected SettingPlain<double> posX_ = new SettingPlain<double>(420);
        [Persistent] public double PosX { get => posX_.targetVal; set => posX_.setTarget(value, nameof(PosX)); }
        [Validated] public double posX { get => posX_.sourceVal; set => posX_.setSource(value, nameof(posX)); }

        /// <summary>
        /// Parsed from text. 5 is what timeout holds after init with no saved values, and 0.01 and
        /// 60 are the limits named in the range error.
        /// </summary>
        protected SettingNumberString<double> timeout_ = new SettingNumberString<double>(5, 5, 0.01, 60);
        [Persistent] public string Timeout { get => timeout_.targetVal; set => timeout_.setTarget(value, nameof(Timeout)); }
        [Validated] public double timeout { get => timeout_.sourceVal; set => timeout_.setSource(value, nameof(timeout)); }

        /// <summary>
        /// After init the number reads -1 while its text reads empty, and no error is reported even
        /// though -1 lies outside 0 to 100.
        /// </summary>
        protected SettingNumberString<int> illuminationPower_ = new SettingNumberString<int>(-1, -1, 0, 100);
        [Persistent] public string IlluminationPower { get => illuminationPower_.targetVal; set => illuminationPower_.setTarget(value, nameof(IlluminationPower)); }
        [Validated] public int illuminationPower { get => illuminationPower_.sourceVal; set => illuminationPower_.setSource(value, nameof(illuminationPower)); }

        /// <summary>
        /// Checked with Validation.filenameValidation; there is no default name.
        /// </summary>
        protected SettingStringString grabbingFilename_ = new SettingStringString(null, Validation.filenameValidation, null, null);
        [Persistent] public string GrabbingFilename { get => grabbingFilename_.targetVal; set => grabbingFilename_.setTarget(value, nameof(GrabbingFilename)); }
        [Validated] public string grabbingFilename { get => grabbingFilename_.sourceVal; set => grabbingFilename_.setSource(value, nameof(grabbingFilename)); }

        /// <summary>
        /// One number per line of text; defaults to 1 and 2.
        /// </summary>
        protected SettingListOfNumberString<int> ports_ = new SettingListOfNumberString<int>(new List<int>() { 1, 2 }, 1, 9);
        [Persistent] public string Ports { get => ports_.targetVal; set => ports_.setTarget(value, nameof(Ports)); }
        [Validated] public List<int> ports { get => ports_.sourceVal; set => ports_.setSource(value, nameof(ports)); }

        /// <summary>
        /// One path per line. A line that Validation.pathExists rejects is dropped from the list,
        /// and its message becomes the error.
        /// </summary>
        protected SettingListOfStringString folders_ = new SettingListOfStringString(new List<string>(), Validation.pathExists);
        [Persistent] public string Folders { get => folders_.targetVal; set => folders_.setTarget(value, nameof(Folders)); }
        [Validated] public List<string> folders { get => folders_.sourceVal; set => folders_.setSource(value, nameof(folders)); }
    }

    /// <summary>
    /// No setting is saved as this type; it notes when reading a file makes one.
    /// </summary>
    [Serializable]
    public class NotASettingValue : ISerializable
    {
        /// <summary>
        /// Set only by the deserialization constructor, so it stays false unless a load constructs
        /// an instance.
        /// </summary>
        public static bool made;
        public NotASettingValue() { }
        protected NotASettingValue(SerializationInfo info, StreamingContext context) { made = true; }
        public void GetObjectData(SerializationInfo info, StreamingContext context) { }
    }

    public class SettingsTests
    {
        /// <summary>
        /// Returns a unique path in the temp folder without creating the file.
        /// </summary>
        private static string tempFile()
        {
            return Path.Combine(Path.GetTempPath(), "lorvedor-" + Guid.NewGuid() + ".settings");
        }

        [Fact]
        public void SavedFileGivesBackTheValues()
        {
            var saved = new SampleSettings();
            saved.init(new Dictionary<string, object>());
            // Values go in through both sides: posX and grabbingFilename as typed values, Timeout
            // and Ports as text. Ports is split at the newline into 3 and 4.
            saved.posX = 100;
            saved.Timeout = "2.5";
            saved.grabbingFilename = "rec.bltstream";
            saved.Ports = "3" + Environment.NewLine + "4";
            string file = tempFile();
            try
            {
                // getPersistentDic supplies the dictionary that is saved, and a new instance then
                // receives the loaded values through init.
                Settings.Settings.save(saved.getPersistentDic(), file);

                var loaded = new SampleSettings();
                loaded.init(Settings.Settings.load(file));

                Assert.Equal(100, loaded.posX);
                Assert.Equal(2.5, loaded.timeout);
                Assert.Equal("rec.bltstream", loaded.grabbingFilename);
                Assert.Equal(new List<int>() { 3, 4 }, loaded.ports);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingOrUnreadableFileGivesAnEmptyDictionary()
        {
            string file = tempFile();
            // The file does not exist yet.
            Assert.Empty(Settings.Settings.load(file));
            try
            {
                // A single byte is not a readable settings file, and load still returns an empty
                // dictionary instead of throwing.
                File.WriteAllBytes(file, new byte[] { 0x01 });
                Assert.Empty(Settings.Settings.load(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FileHoldingATypeNoSettingIsSavedAsIsNotRead()
        {
            // An enum, a Roi and a nested list of plugin dictionaries are types that settings are
            // saved as, and each one round-trips.
            var dic = new Dictionary<string, object>()
            {
                { "ProgramMode", ProgramMode.Roi },
                { "Roi", new Roi(0.1, 0.2, 0.3, 0.4) },
                { "PluginsSettings", new List<Dictionary<string, object>>() { new Dictionary<string, object>() { { "PosX", 1.5 } } } },
            };
            string file = tempFile();
            try
            {
                Settings.Settings.save(dic, file);
                var loaded = Settings.Settings.load(file);
                Assert.Equal(ProgramMode.Roi, loaded["ProgramMode"]);
                Assert.True(((Roi)loaded["Roi"]).Equals(0.1, 0.2, 0.3, 0.4));
                Assert.Equal(1.5, ((List<Dictionary<string, object>>)loaded["PluginsSettings"]).Single()["PosX"]);

                // One entry of another serializable type makes load return an empty dictionary for
                // the whole file. The flag shows that the entry's constructor never ran.
                dic["Other"] = new NotASettingValue();
                Settings.Settings.save(dic, file);
                Assert.Empty(Settings.Settings.load(file));
                Assert.False(NotASettingValue.made);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FirstStartKeepsEveryDeclaredDefault()
        {
            var settings = new SampleSettings();
            settings.init(new Dictionary<string, object>());

            Assert.Equal(420, settings.posX);
            Assert.Equal(5, settings.timeout);
            Assert.Equal(-1, settings.illuminationPower);
            Assert.Equal("", settings.IlluminationPower);
            Assert.Equal(new List<int>() { 1, 2 }, settings.ports);
            // A fresh instance with nothing loaded reports no errors.
            Assert.False(settings.hasError(out List<string> errors));
        }

        [Theory]
        [InlineData("61", "Please enter a value in the range 0.01 - 60.")]
        [InlineData("abc", "Input is not a Double")]
        public void BadNumberIsReportedAndTheDefaultKept(string typed, string message)
        {
            var settings = new SampleSettings();
            settings.init(new Dictionary<string, object>());
            // 7 is set first to show that bad text restores the declared default 5, not the
            // previous value.
            settings.timeout = 7;

            settings.Timeout = typed;

            Assert.Equal(5, settings.timeout);
            Assert.True(settings.hasError(out List<string> errors));
            // hasError prefixes each message with the property name and the typed text, while
            // GetErrors for that property returns just the message.
            Assert.Equal("Timeout: '" + typed + "': " + message, errors.Single());
            Assert.Equal(new[] { message }, settings.GetErrors("Timeout").Cast<string>());
        }

        [Fact]
        public void ListOfNumbersSplitsLinesAndReportsABadLine()
        {
            var settings = new SampleSettings();
            settings.init(new Dictionary<string, object>());

            settings.Ports = "5" + Environment.NewLine + "x" + Environment.NewLine + "7";

            // The bad middle line is dropped and the lines around it still parse, giving 5 and 7,
            // with one error for the whole property.
            Assert.Equal(new List<int>() { 5, 7 }, settings.ports);
            Assert.True(settings.hasError("Ports", out string error));
            Assert.Equal("At least one line is not a Int32!!", error);
        }

        [Fact]
        public void ListOfStringsReportsALineItsValidationRejects()
        {
            var settings = new SampleSettings();
            settings.init(new Dictionary<string, object>());
            // A fresh Guid under the temp folder names a directory that does not exist.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            settings.Folders = Path.GetTempPath() + Environment.NewLine + missing;

            Assert.Equal(new List<string>() { Path.GetTempPath() }, settings.folders);
            Assert.True(settings.hasError("Folders", out string error));
            // The expected error is taken from the validator itself, so the test does not depend
            // on its wording.
            Assert.Equal(Validation.pathExists(missing), error);
        }
    }
}
