using System.Timers;

namespace SollaTra.Common.Utility
{
    /// <summary>
    /// 错误日志类别
    /// </summary>
    enum CategoryLog
    {
        /// <summary>
        /// No explicit values; the order fixes the numbers Error zero through Info four.
        /// </summary>
        Error,//错误日志
        Debug,//调试信息
        Warn,//警告信息
        System,//后台系统信息
        Info,//信息，调试模块保存记录。
    }
}
