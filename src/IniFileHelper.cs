/*
 * Reads one value from an INI file by scanning its UTF-8 text line by line on every call. The
 * value is then copied into a caller's StringBuilder using the Win32 truncation rule. FindValue
 * reports a miss as null. GetPrivateProfileString turns a miss into the default, or into an empty
 * string when the default is null, and then truncates. Nothing is cached, so edits to the file are
 * seen by the next call.
 */
namespace Com.Pelvitia.PC.TouchMemo
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// INIファイルから値を読み込みます。
    /// Windows の GetPrivateProfileString と同じ規則で、UTF-8 のファイルを読みます。
    /// </summary>
    internal class IniFileHelper
    {
        /// <summary>
        /// INIファイルのパス。
        /// </summary>
        private string m_path;

        /// <summary>
        /// <see cref="IniFileHelper"/>クラスの新しいインスタンスを生成します。
        /// </summary>
        /// <param name="path">INIファイルのパス。</param>
        public IniFileHelper(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// 指定したセクションとキーの値を取得します。
        /// セクション名とキー名は大文字と小文字を区別せずに比較し、値の前後の空白は取り除きます。
        /// </summary>
        /// <param name="section">セクション名。</param>
        /// <param name="key">キー名。</param>
        /// <param name="defaultValue">ファイル、セクション、キーのいずれかが見つからない場合の値。</param>
        /// <param name="returnedString">値を受け取るバッファ。</param>
        /// <param name="size">バッファの大きさ。終端の分を含むため、最大で size - 1 文字をコピーします。</param>
        /// <returns>バッファにコピーした文字数。</returns>
        public uint GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, uint size)
        {
            // A value that is found wins even when it is empty, so a line "Key=" yields an empty
            // string rather than the default.
            string value = FindValue(section, key) ?? defaultValue ?? string.Empty;

            // Size 0 leaves no room even for a terminator, so the buffer is left as it was and 0
            // is returned.
            if (size == 0)
            {
                return 0;
            }

            // For "Touch memo" and size 5, the length is min(10, 4) = 4, which gives "Touc".
            int length = (int)Math.Min((uint)value.Length, size - 1);
            // Clearing the buffer first means it holds only this value, even if it held text from
            // an earlier read.
            returnedString.Length = 0;
            returnedString.Append(value, 0, length);
            return (uint)length;
        }

        /// <summary>
        /// 指定したセクションとキーの値を検索します。
        /// </summary>
        /// <param name="section">セクション名。</param>
        /// <param name="key">キー名。</param>
        /// <returns>見つかった値。見つからない場合は<see langword="null"/>。</returns>
        private string FindValue(string section, string key)
        {
            // A missing file is treated the same as a missing key, so the caller's default
            // applies.
            if (!File.Exists(m_path))
            {
                return null;
            }

            bool inSection = false;
            // The whole file is read for each lookup. ReadAllLines drops a leading UTF-8
            // byte-order mark if one is present.
            foreach (string rawLine in File.ReadAllLines(m_path, Encoding.UTF8))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal))
                {
                    // セクションの見出し行
                    int end = line.IndexOf(']');
                    // A header without ']' takes the rest of the line as its name. "[ Main ]"
                    // yields " Main ", which is trimmed below to "Main".
                    string name = (end < 0) ? line.Substring(1) : line.Substring(1, end - 1);
                    // Every header resets inSection, so keys are matched only under the most
                    // recent header. A later section with the same name is searched as well.
                    inSection = string.Equals(name.Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection)
                {
                    int separator = line.IndexOf('=');
                    // separator > 0 skips lines with no '=' and lines that start with '='. The
                    // first matching line wins, so a repeated key returns its first value.
                    if (separator > 0 && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the first '=' splits the line, so the value may itself contain '='.
                        return line.Substring(separator + 1).Trim();
                    }
                }
            }

            return null;
        }
    }
}
