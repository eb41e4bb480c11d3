namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    /// <summary>
    /// 虚拟调色电器接口
    /// </summary>
    interface IVirtualDriver
    {
        /// <summary>
        /// 是否运行
        /// </summary>
        bool IsRun { get; set; }

        /// <summary>
        /// 运行
        /// </summary>
        void DriverRun();

        /// <summary>
        /// 反馈错误
        /// </summary>
        /// <param name="errorcode">错误码</param>
        void FeedbackError(string errorcode);
    }
}
