/*
 * Holds string settings in a Hashtable and moves them to and from simple key=value text files.
 * Load reads lines, skips comment lines and lines without "=", and overwrites keys that already
 * exist. Store writes a timestamp line starting with "#", which Load skips as a comment, then
 * every entry in the table's own order. Getters turn missing keys into null or a caller default.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 共通日志配置文件解析类
    /// </summary>
    internal class LogProperties : Hashtable
    {
        public LogProperties()
        {
        }
        public LogProperties(LogProperties defaults)
        {
            foreach (DictionaryEntry element in defaults)
            {
                this.Add(element.Key, element.Value);
            }
        }

        public void Load(LogProperties hashProperties)
        {
            foreach (DictionaryEntry element in hashProperties)
            {
                this[element.Key] = element.Value;
            }
        }

        public void Load(string propertiesFileName)
        {
            Load(propertiesFileName, Encoding.Default);
        }

        public void Load(string propertiesFileName, Encoding encoding)
        {
            StreamReader streamReader = new StreamReader(propertiesFileName, encoding);

            Load(streamReader);

            streamReader.Close();
            streamReader.Dispose();
        }

        public void Load(StreamReader streamReader)
        {

            string propertiesLine = streamReader.ReadLine();

            while (propertiesLine != null)
            {
                propertiesLine = propertiesLine.Trim();

                // Lines starting with #, \\, // or -- are comments; the # form also covers the
                // timestamp header that Store writes.
                if (propertiesLine.StartsWith("#")
                    || propertiesLine.StartsWith(@"\\")
                    || propertiesLine.StartsWith("//")
                    || propertiesLine.StartsWith("--")
                    )
                {
                    propertiesLine = streamReader.ReadLine();
                    continue;
                }

                int index = propertiesLine.IndexOf("=");

                if (index < 0)
                {
                    propertiesLine = streamReader.ReadLine();
                    continue;
                }

                // The whole line was trimmed first and is split at the first "=", so " a = b=c "
                // gives key "a" and value "b=c"; blank lines have no "=" and were already skipped.
                string key = propertiesLine.Substring(0, index).TrimEnd();
                string value = propertiesLine.Substring(index + 1).TrimStart();

                // Indexer assignment rather than Add, so a repeated key keeps its last value.
                this[key] = value;

                propertiesLine = streamReader.ReadLine();
            }
        }

        public void Store(string propertiesFileName)
        {
            Store(propertiesFileName, Encoding.Default);
        }

        public void Store(string propertiesFileName, Encoding encoding)
        {

            // Creates the target folder if needed; the file itself is overwritten, not appended.
            FileInfo f = new FileInfo(propertiesFileName);
            if (!f.Directory.Exists)
            {
                f.Directory.Create();
            }

            StreamWriter streamWriter = new StreamWriter(propertiesFileName, false, encoding);

            Store(streamWriter);

            streamWriter.Close();
            streamWriter.Dispose();
        }

        public void Store(StreamWriter streamWriter)
        {
            int i = 0;
            streamWriter.WriteLine("#" + DateTime.Now.ToString());

            foreach (DictionaryEntry element in this)
            {
                string propertiesLine = string.Concat(element.Key, "=", element.Value);
                streamWriter.WriteLine(propertiesLine);

                i = i + 1;
                // Every 1001 lines the buffer is flushed; the final Flush after the loop covers
                // the rest.
                if (i > 1000)
                {
                    i = 0;
                    streamWriter.Flush();
                }
            }

            streamWriter.Flush();
        }

        public string GetProperty(string key)
        {
            // Missing keys and keys holding null both give null.
            return this[key] == null ? null : this[key].ToString();
        }

        public string GetProperty(string key, string defaultValue)
        {
            string value = GetProperty(key);
            return value == null ? defaultValue : value;
        }

        public void SetProperty(string key, string value)
        {
            if (value != null)
            {
                value = value.Trim();
            }
            // The value is trimmed only when not null, while a null key throws at Trim; an
            // existing key is overwritten.
            this[key.Trim()] = value;
        }

        public void AddProperty(string key, string value)
        {
            if (value != null)
            {
                value = value.Trim();
            }
            // Unlike SetProperty, Hashtable.Add throws ArgumentException when the trimmed key is
            // already present.
            this.Add(key.Trim(), value);
        }
    }
}
