namespace SollaTra.Common.Utility
{
    /// <summary>
    /// 异常处理
    /// </summary>
    delegate void ExceptionCommandHandle(ExceptionCommandEventArgs e);

    /// <summary>
    /// 异常等级
    /// </summary>
    enum ExceptionLevel
    {
        /// <summary>
        /// Ordered by increasing severity, so numeric comparison ranks levels.
        /// </summary>
        Information,
        Warning,
        Error,
        FatalError
    }
}
