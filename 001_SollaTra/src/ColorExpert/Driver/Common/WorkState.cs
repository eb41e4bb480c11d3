namespace SollaTra.ColorExpert.Driver.Common
{
    /// <summary>
    /// 工作状态(MyAutoResetEvent的应答值)
    /// </summary>
    static class WorkState
    {
        /// <summary>
        /// 终止：负值，等待的线程放弃当前工作
        /// </summary>
        public const int Terminated = -1;
        /// <summary>
        /// 继续
        /// </summary>
        public const int Continue = 1;
    }
}
