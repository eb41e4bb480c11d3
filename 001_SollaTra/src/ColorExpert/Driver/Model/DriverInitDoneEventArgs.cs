using System;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 驱动配置工作流结束事件参数
    /// </summary>
    class DriverInitDoneEventArgs : EventArgs
    {
        /// <summary>
        /// 设备代码
        /// </summary>
        public string DispenserCode { get; private set; }
        /// <summary>
        /// 是否已完成驱动配置工作流
        /// </summary>
        public bool IsSuccess { get; private set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public string ErrorCode { get; private set; }
        /// <summary>
        /// 错误说明
        /// </summary>
        public string ErrorText { get; private set; }
        /// <summary>
        /// 驱动配置工作流
        /// </summary>
        /// <param name="drivercode"></param>
        /// <param name="success"></param>
        public DriverInitDoneEventArgs(string drivercode, bool success)
        {
            // With this constructor ErrorCode and ErrorText stay null, so handlers must allow for
            // null when IsSuccess is false.
            this.DispenserCode = drivercode;
            this.IsSuccess = success;
        }
        /// <summary>
        /// 驱动配置工作流
        /// </summary>
        /// <param name="drivercode"></param>
        /// <param name="success"></param>
        /// <param name="code"></param>
        /// <param name="message"></param>
        public DriverInitDoneEventArgs(string drivercode, bool success, string code, string message)
        {
            // Use this constructor for a failure that has a code and a message.
            this.DispenserCode = drivercode;
            this.IsSuccess = success;
            this.ErrorCode = code;
            this.ErrorText = message;
        }
    }
}
