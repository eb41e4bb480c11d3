using SollaTra.ColorExpert.Driver.Model;
using SollaTra.Common.Utility;
using System;

namespace SollaTra.ColorExpert.Driver.CommunicateManage
{
    /// <summary>
    /// 串口管理接口
    /// </summary>
    interface IPortManage
    {
        /// <summary>
        /// Raised for each received command; subscribe before Open so early replies are not missed.
        /// </summary>
        event EventHandler<CmdReceivedEventArgs> CmdReceived;
        /// <summary>
        /// Raised when port communication fails, separate from the bool results of Open and
        /// SendCmd.
        /// </summary>
        event EventHandler<CommunicateErrorEventArgs> CommunicateError;

        /// <summary>
        /// 打开
        /// </summary>
        /// <returns>是否成功</returns>
        bool Open();

        /// <summary>
        /// 关闭
        /// </summary>
        void Close();
        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        bool SendCmd(string cmd);

        /// <summary>
        /// 清除接收缓存
        /// </summary>
        void ClearCache();

        /// <summary>
        /// 开启或者关闭查询定时器
        /// </summary>
        /// <param name="state">状态</param>
        /// <param name="interval">间隔(单位秒)</param>
        void SetTimer(bool state, double interval = 3);

    }
}
