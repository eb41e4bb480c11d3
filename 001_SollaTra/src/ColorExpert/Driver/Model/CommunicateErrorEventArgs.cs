/*
 * Event data holding a communication error code, set by the constructor and read-only to
 * subscribers.
 */
using System;

namespace SollaTra.ColorExpert.Driver.Model
{
    class CommunicateErrorEventArgs:EventArgs
    {
        /// <summary>
        /// 错误Code
        /// </summary>
        public string ErrorCode { get; private set; }

        public CommunicateErrorEventArgs(string code)
        {
            this.ErrorCode = code;
        }
    }
}
