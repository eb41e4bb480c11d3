/*
 * Prompt message kinds are numbered 0 to 6; FatalError is 4, which sits below Error at 5.
 */
using System;

namespace SollaTra.Common.Utility
{
    /// <summary>
    /// 提示信息种类
    /// </summary>
    enum ShowMessageType
    {
        Information = 0,
        Message = 1,
        Question = 2,
        Warning = 3,
        FatalError = 4,
        Error = 5,
        Progress = 6,
    }
}
