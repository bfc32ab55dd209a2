/*
 * Reads and writes INI keys through the kernel32 profile functions, and deletes sections or keys
 * by rewriting the whole file. Deletion reads and writes with Encoding.Default, line by line, and
 * drops empty lines as it goes.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using System.IO;

namespace SYRAVIO.DalvoLin.Base
{
    public class ReadWriteIniFile
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def,
            StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string def,
            string filePath);

        public ReadWriteIniFile(string FileName)
        {
            m_FileName = FileName;
        }

        public string ReadString(string GroupName, string key)
        {
            // At most 1000 characters come back, and a missing key yields the "" default.
            StringBuilder str = new StringBuilder(1000);
            GetPrivateProfileString(GroupName, key, "", str, 1000, m_FileName);
            return str.ToString();
        }

        public void WriteString(string GroupName, string key, string Value)
        {
            WritePrivateProfileString(GroupName, key, Value, m_FileName);
        }
        private string m_FileName;

        /// <summary>
        /// 这里删除文件中指定的节，
        /// </summary>
        /// <param name="Section">需要删除的节的名字，不带[]</param>
        public void DeleteValue(string Section)
        {
            // The brackets make the match compare whole lines, e.g. "Main" becomes "[Main]". A
            // header line with extra spaces will not match.
            Section = "[" + Section + "]";
            delete(Section, "");
        }
        /// <summary>
        /// 这里删除文件中在指定的节中指定的键
        /// </summary>
        /// <param name="Section">在ini文件中[]内部的值</param>
        /// <param name="Key">该节中的键的名字</param>
        public void DeleteValue(string Section, string Key)
        {
            Section = "[" + Section + "]";
            // Appending "=" keeps "Port" from matching "PortRange=1". A line written as "Port ="
            // does not match.
            Key += "=";
            delete(Section, Key);
        }


        /// <summary>
        /// Copies every line except the ones being removed. With a key, it keeps the section header
        /// and following lines up to the first line starting with the key. That key line is
        /// dropped, and the remaining lines return to the outer loop and are copied. With an empty
        /// key, it skips all lines after the header up to the next "[...]" line, which is kept. The
        /// file is then overwritten with the collected text.
        /// </summary>
        private void delete(string Section, string Key)
        {
            StreamReader read = new StreamReader(m_FileName, Encoding.Default);
            string sFileContent = "";

            while (read.Peek() >= 0)
            {
                string line = read.ReadLine();
                if (Section == line)
                {
                    if (Key != "")
                    {
                        sFileContent = sFileContent + addNewline(line);
                        while (read.Peek() >= 0)
                        {
                            line = read.ReadLine();
                            if (!line.StartsWith(Key))
                                sFileContent = sFileContent + addNewline(line);
                            else
                                break;
                            // That header was already appended, so stopping here hands the rest of
                            // the file back to the outer copy loop.
                            if (line.StartsWith("[") && line.EndsWith("]"))
                                break;
                        }
                    }
                    else
                    {
                        while (read.Peek() >= 0)
                        {
                            line = read.ReadLine();
                            // Guards the index checks below against empty lines.
                            if (line != "")
                            {
                                if (line[0] == '[' && line[line.Length - 1] == ']')
                                {
                                    sFileContent = sFileContent + addNewline(line);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                    sFileContent = sFileContent + addNewline(line);
            }
            read.Close();
            StreamWriter write = new StreamWriter(m_FileName, false, Encoding.Default);
            // WriteLine adds one more line break after the collected text.
            write.WriteLine(sFileContent);
            write.Close();
        }
        private string addNewline(string str)
        {
            // Empty strings get no line break, so blank lines vanish from the rewritten file, e.g.
            // "a", "", "b" becomes "a\r\nb\r\n".
            if (str != "")
                str = str + "\r\n";
            return (str);
        }
    }
}
