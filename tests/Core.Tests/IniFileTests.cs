/*
 * Checks the INI readers FileINI and IniFile against a CABINET1.INI written in Windows-1252. The
 * file holds a comment line, a padded key, a quoted value with a trailing space, an empty value
 * and two sections. Each test builds its own temp folder and deletes it on Dispose. The tests
 * cover case-insensitive section and key lookup, writing and deleting, trimming and quote
 * handling, the length cut on read, and how sections and keys are listed.
 */
using System;
using System.IO;
using System.Text;
using Cyvelix.Core.File;
using Xunit;

namespace Core.Tests
{
    public class IniFileTests : IDisposable
    {
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        private readonly string dir = Path.Combine(Path.GetTempPath(), "initests_" + Guid.NewGuid().ToString("N"));

        public IniFileTests()
        {
            Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(Path.Combine(dir, "CABINET1.INI"),
                "; réglages\r\n[Agenda]\r\n  Fauteuils = 2 \r\nNom=\"Cabinet Frédéric \"\r\nVide=\r\n\r\n[SMS]\r\nsmsconfig=1\r\n", Ansi);
        }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Every forward slash of the folder becomes a backslash, and the name is joined with a
        /// backslash, so the readers always get a Windows-style path. The first test also asks for
        /// the file in lower case while it sits on disk in upper case.
        /// </summary>
        private string WinPath(string name) { return dir.Replace('/', '\\') + "\\" + name; }

        [Fact]
        public void SettingsAreReadWrittenAndDeletedInTheIniFile()
        {
            var ini = new FileINI(WinPath("cabinet1.ini"));
            Assert.Equal("1", ini.IniReadValue("sms", "SMSCONFIG"));
            // A missing key reads as an empty string, not null.
            Assert.Equal("", ini.IniReadValue("SMS", "absent"));

            ini.IniWriteValue("SMS", "smsconfig", "0");
            ini.IniWriteValue("Sms", "Expediteur", "Dr Noël");
            Assert.Equal("0", ini.IniReadValue("SMS", "smsconfig"));
            Assert.Equal("Dr Noël", ini.IniReadValue("SMS", "expediteur"));

            // A null value removes the key. The expected text shows that only that line goes: the
            // comment, the spacing, the quotes and the empty value stay, and the new key sits at
            // the end of its section.
            ini.IniWriteValue("SMS", "smsconfig", null);
            Assert.Equal("", ini.IniReadValue("SMS", "smsconfig"));
            Assert.Equal("; réglages\r\n[Agenda]\r\n  Fauteuils = 2 \r\nNom=\"Cabinet Frédéric \"\r\nVide=\r\n\r\n[SMS]\r\nExpediteur=Dr Noël\r\n",
                System.IO.File.ReadAllText(Path.Combine(dir, "CABINET1.INI"), Ansi));
        }

        [Fact]
        public void ValuesFollowTheWindowsProfileRules()
        {
            var ini = new IniFile(WinPath("CABINET1.INI"));
            // trimmed, quotes stripped, defaults only for what is absent
            Assert.Equal("2", ini.GetStringValue("AGENDA", "fauteuils", "1"));
            Assert.Equal("Cabinet Frédéric ", ini.GetStringValue("agenda", "NOM", ""));
            Assert.Equal("", ini.GetStringValue("Agenda", "Vide", "x"));
            // The default is trimmed as well, so "def  " comes back as "def".
            Assert.Equal("def", ini.GetStringValue("Agenda", "Absent", "def  "));
            Assert.Equal("def", ini.GetStringValue("Absente", "Nom", "def"));

            // a value is cut to the buffer size less the NUL
            ini.IniWriteValue("Agenda", "Long", new string('x', 300));
            // A value of 300 characters is written, but only 254 are read back.
            Assert.Equal(254, ini.IniReadValue("Agenda", "Long").Length);

            // a null key deletes the section; a missing file and section are created
            ini.IniWriteValue("agenda", null, null);
            Assert.Equal("", ini.IniReadValue("Agenda", "Fauteuils"));
            Assert.Equal("1", ini.IniReadValue("SMS", "smsconfig"));
            var created = new FileINI(WinPath("CABINET2.INI"));
            created.IniWriteValue("Agenda", "Fauteuils", "3");
            // A file that did not exist gets a section header and the key, each line ending in
            // CRLF.
            Assert.Equal("[Agenda]\r\nFauteuils=3\r\n", System.IO.File.ReadAllText(Path.Combine(dir, "CABINET2.INI")));
        }

        [Fact]
        public void SectionsAndKeysOfTheIniFileAreListed()
        {
            var ini = new IniFile(WinPath("CABINET1.INI"));
            // Names come back as spelled in the file, whatever case they were asked for with.
            Assert.Equal(new[] { "Agenda", "SMS" }, ini.GetCategories());
            Assert.Equal(new[] { "Fauteuils", "Nom", "Vide" }, ini.GetKeys("agenda"));
            Assert.Empty(ini.GetKeys("Absente"));
        }
    }
}
