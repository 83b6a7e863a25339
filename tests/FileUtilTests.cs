/*
 * Exercises FileUtil in three roles: an INI store read and written by section and key, plain text
 * file reading and writing, and several log writers whose files are checked where they land. Each
 * test gets its own temporary directory, because xUnit builds a new instance for each test.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Base.Core.Util;
using Xunit;

namespace CydaRel.Tests
{
    /// <summary>
    /// FileUtil: INI settings through the kernel32 stand-in, text files, logs
    /// </summary>
    public class FileUtilTests
    {
        private readonly string dir = Directory.CreateTempSubdirectory("cydarel").FullName;

        [Fact]
        public void Ini_WritesAndReadsKeysInTwoSections()
        {
            string path = Path.Combine(dir, "setting.ini");
            // The file must exist first: on a missing file Write returns false and creates
            // nothing, as the next test shows.
            FileUtil.Create(path);
            FileUtil ini = new FileUtil(path);
            Assert.True(ini.Write("port", "name", "COM3"));
            Assert.True(ini.Write("user", "name", "ann"));
            Assert.True(ini.Write("port", "baud", "115200"));
            Assert.True(ini.Write("port", "name", "COM4"));
            Assert.Equal("COM4", ini.Read("port", "name", "none"));
            Assert.Equal("115200", ini.Read("port", "baud", "none"));
            Assert.Equal("ann", ini.Read("user", "name", "none"));
            Assert.Equal("none", ini.Read("user", "baud", "none"));
            Assert.Equal("none", ini.Read("other", "name", "none"));
            // A single match shows that writing name again replaced COM3 in place rather than
            // adding a second line.
            Assert.Single(Regex.Matches(File.ReadAllText(path), "name=COM"));
            // A fresh instance reads the same value, so the value comes from the file and not from
            // the first instance.
            Assert.Equal("COM4", new FileUtil(path).Read("port", "name", "none"));
        }

        [Fact]
        public void Ini_OnAFileThatDoesNotExist_ReadsTheDefault_AndDoesNotWrite()
        {
            FileUtil ini = new FileUtil(Path.Combine(dir, "missing.ini"));
            Assert.Equal("none", ini.Read("port", "name", "none"));
            Assert.False(ini.Write("port", "name", "COM3"));
            Assert.False(File.Exists(Path.Combine(dir, "missing.ini")));
        }

        [Fact]
        public void TextFile_WritesAndReads()
        {
            string path = Path.Combine(dir, "text.txt");
            FileUtil.Create(path);
            FileUtil.Write(path, "first\nsecond");
            // Read drops the line break, while ReadFile keeps it, with either share mode.
            Assert.Equal("firstsecond", FileUtil.Read(path));
            Assert.Equal("first\nsecond", FileUtil.ReadFile(path, FileAccess.Read, FileShare.ReadWrite));
            // A second Write replaces the text rather than appending to it.
            FileUtil.Write(path, "third");
            Assert.Equal("third", FileUtil.ReadFile(path, FileAccess.Read, FileShare.None));
            Assert.Equal("third", FileUtil.Read(path));
        }

        [Fact]
        public void Logs_WriteTheirTimestampedLines_WhereTheCodePutsThem()
        {
            string stamp = @"\[\d\d:\d\d:\d\d\] ";
            string full = @"\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\]";
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string text = "line " + Guid.NewGuid();
            string home = AppDomain.CurrentDomain.BaseDirectory;

            // With the day's file deleted first, Log returns true and then false on the second
            // call, yet both lines are appended, each ending in \n.
            File.Delete(home + "logs\\" + date + ".log");
            Assert.True(FileUtil.Log(text));
            Assert.False(FileUtil.Log(text));
            Assert.Matches("^" + stamp + text + "\n" + stamp + text + "\n$", File.ReadAllText(home + "logs\\" + date + ".log"));

            FileUtil.ErrLog(text);
            // ErrLog writes under the working directory and ends its line with \r\n. Lines from
            // earlier runs may come before it, so the pattern is not anchored at the start.
            Assert.Matches(stamp + text + "\r\n$", File.ReadAllText("Logs\\" + date + ".log"));

            FileUtil.AddLog(text, dir);
            Assert.Matches("^" + stamp + text + "\r\n$", File.ReadAllText(dir + "\\Logs\\" + date + ".log"));

            FileUtil.WriteErrorLog(text);
            Assert.Matches(full + text + "\n$", File.ReadAllText(home + "\\Log.txt"));

            FileUtil.WriteLog(text);
            // The test does not fix the name of WriteLog's file, so every file in Logs is
            // searched.
            string[] logs = Directory.GetFiles(Path.Combine(home, "Logs\\"));
            Assert.Contains(logs, log => Regex.IsMatch(File.ReadAllText(log), full + text + "\n"));

            File.Delete(home + "\\upload.txt");
            Assert.True(FileUtil.AddUploadInfo(text));
            // The second call returns false but still appends its value, and each value is
            // followed by @.
            Assert.False(FileUtil.AddUploadInfo("2"));
            Assert.Equal(text + "@2@", File.ReadAllText(home + "\\upload.txt"));
        }
    }
}
