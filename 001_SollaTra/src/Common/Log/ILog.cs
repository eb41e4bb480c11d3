using System.Collections;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 记日志接口
    /// </summary>
    interface ILog
    {
        /// <summary>
        /// 写文件
        /// </summary>
        /// <param name="listenserProperty">文件属性</param>
        /// <param name="content">写内容</param>
        void AppendFile(Hashtable listenserProperty, string content);
    }
}
