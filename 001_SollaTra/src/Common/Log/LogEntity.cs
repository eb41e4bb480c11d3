/*
 * Plain settable strings; LogWriteThreadByFile writes only LOG_CONTENTS to its file.
 */
namespace SollaTra.Common.Log
{
    /// <summary>
    /// 一条日志内容及其输出文件
    /// </summary>
    internal class LogEntity
    {
        public string LOG_CONTENTS { get; set; }

        public string FILE_DIR_NAME { get; set; }

        public string LOG_FILE_SUFFIX { get; set; }

        public string LOG_EXTENSION { get; set; }
    }
}
