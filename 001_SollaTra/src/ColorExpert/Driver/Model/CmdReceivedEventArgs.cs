/*
 * Event data holding one received command string, set once by the constructor and read-only
 * afterwards.
 */
using System;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 命令接收事件参数
    /// </summary>
    class CmdReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// 接收到的命令
        /// </summary>
        public string ReceivedCmd { get; private set; }

        public CmdReceivedEventArgs(string cmd)
        {
            this.ReceivedCmd = cmd;
        }
    }
}
