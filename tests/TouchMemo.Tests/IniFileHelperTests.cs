/*
 * Exercises IniFileHelper against a temporary file and against the shipped StringResources.ini,
 * checking lookup, case and whitespace rules, defaults, truncation and UTF-8 decoding. xUnit
 * creates a new instance for each test and disposes it afterwards, so each test gets its own
 * random path and the file is deleted when the test ends.
 */
namespace Com.Pelvitia.PC.TouchMemo.Tests
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using Xunit;

    public class IniFileHelperTests : IDisposable
    {
        private readonly string m_path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, which covers the test that never
            // writes m_path.
            File.Delete(m_path);
        }

        private string Read(string path, string section, string key, string defaultValue = "default", uint size = 1024)
        {
            var sb = new StringBuilder(1024);
            uint count = new IniFileHelper(path).GetPrivateProfileString(section, key, defaultValue, sb, size);
            // Each read also checks that the returned count matches the length of the text
            // actually placed in the buffer.
            Assert.Equal((uint)sb.Length, count);
            return sb.ToString();
        }

        [Fact]
        public void EveryKeyThatStringResourceManagerReadsIsInTheShippedIni()
        {
            // The relative path climbs from the test output directory to the source folder, so
            // this test depends on the repository layout.
            string src = Path.Combine(AppContext.BaseDirectory, "../../../../../src");
            string ini = Path.Combine(src, "StringResources.ini");
            string code = File.ReadAllText(Path.Combine(src, "StringResourceManager.cs"));

            // The pattern captures the section and key from calls written with two literal string
            // arguments. The count check fails if the pattern finds too few calls to be
            // meaningful.
            var calls = Regex.Matches(code, "GetPrivateProfileString\\(\"(\\w+)\", \"(\\w+)\"");
            Assert.True(calls.Count > 40);
            foreach (Match call in calls)
            {
                // With an empty default, a missing or empty key reads as empty and fails this
                // assertion.
                Assert.NotEqual("", Read(ini, call.Groups[1].Value, call.Groups[2].Value, ""));
            }

            Assert.True(int.Parse(Read(ini, "MemoEditWindowResources", "TextMemoMaximumLineCount")) > 1);
            Assert.True(int.Parse(Read(ini, "MemoEditWindowResources", "TextMemoMaximumLength")) > 1);
        }

        [Fact]
        public void FindsSectionAndKeyIgnoringCaseAndTrimsTheValue()
        {
            // The text mixes LF and CRLF line endings, pads the header and key with spaces, and
            // repeats a key, which pins down trimming, section scoping and first-match behaviour.
            File.WriteAllText(m_path, "[Other]\nTitle=wrong\n\n  [ Main ]  \n  title =  Touch memo  \r\nTitle=second\n");

            Assert.Equal("Touch memo", Read(m_path, "MAIN", "TITLE"));
            Assert.Equal("wrong", Read(m_path, "other", "title"));
        }

        [Fact]
        public void GivesTheDefaultWhenTheFileSectionOrKeyIsMissing()
        {
            File.WriteAllText(m_path, "[Main]\nTitle=Touch memo\n");

            Assert.Equal("default", Read(m_path + ".missing", "Main", "Title"));
            Assert.Equal("default", Read(m_path, "Missing", "Title"));
            Assert.Equal("default", Read(m_path, "Main", "Missing"));
        }

        [Fact]
        public void CopiesAtMostOneCharacterLessThanTheSize()
        {
            File.WriteAllText(m_path, "[Main]\nTitle=Touch memo\n");

            // Size 5 keeps 4 characters, size 0 leaves the new buffer empty, and size 4 cuts the
            // default "default" to "def".
            Assert.Equal("Touc", Read(m_path, "Main", "Title", size: 5));
            Assert.Equal("", Read(m_path, "Main", "Title", size: 0));
            Assert.Equal("def", Read(m_path, "Main", "Missing", size: 4));
        }

        [Fact]
        public void ReadsTheFileAsUtf8WithOrWithoutByteOrderMark()
        {
            // The text must decode the same with a byte-order mark here as without one below.
            File.WriteAllText(m_path, "[Main]\nTitle=付箋メモ\n", new UTF8Encoding(true));
            Assert.Equal("付箋メモ", Read(m_path, "Main", "Title"));

            File.WriteAllText(m_path, "[Main]\nTitle=付箋メモ\n", new UTF8Encoding(false));
            Assert.Equal("付箋メモ", Read(m_path, "Main", "Title"));
        }
    }
}
