using System;

namespace SollaTra.Common.Utility
{
    /// <summary>
    /// Holds details about a file. Fields that are never set keep their defaults: false,
    /// DateTime.MinValue, null, or 0.
    /// </summary>
    class FileInformation
    {
        /// <summary>
        /// 文件是否存在
        /// </summary>
        public bool IsExist;
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatetionTime;
        /// <summary>
        /// 最后修改时间
        /// </summary>
        public DateTime LastWriteTime;
        /// <summary>
        /// 文件版本
        /// </summary>
        public string Version;
        /// <summary>
        /// 文件hashCode
        /// </summary>
        public string HashCode;

        /// <summary>
        /// 文件的大小
        /// </summary>
        public long Length; 
        /// <summary>
        /// 版本更新次数
        /// </summary>
        public long UpdateNum;
    }

    
}
