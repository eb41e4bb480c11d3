/*
 * Renders log entries as fixed "Name:value" text blocks, one field per CRLF-ended line, stamped
 * with the local time, the level, the module name, and the class and method of the code that asked
 * to log. Logger copies its settings into the static fields before each call. The caller is found
 * by walking the current stack a fixed number of frames up. A separate helper collects operating
 * system and process facts into a tag-style string.
 */
using System;
using System.Text;
using SollaTra.Common.Utility;
using System.Diagnostics;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 日志内容排版类
    /// </summary>
    internal class LogLayOut
    {
        internal static string SoftWareName = string.Empty;

        /// <summary>
        /// Printed as the ModelName line of every entry; Logger overwrites it before each format
        /// call.
        /// </summary>
        internal static string ModelName = string.Empty;

        internal static string ShopCode = string.Empty;

        internal static string FormatLogInfo(string message, CategoryLog category, int stackLevel = 0, string errorCode = "")
        {
            StackTrace ss = new StackTrace();
            // Frame 0 is this method, 1 is Logger.FormatLogContent, 2 is the Logger.Write
            // overload, so 3 is the code that called Logger.Write; stackLevel skips further
            // frames, for example 1 when a helper wraps Logger.Write so that the helper's caller
            // is reported. A stack shallower than 4 + stackLevel frames makes GetFrame return null
            // and this line throw.
            System.Reflection.MethodBase method = ss.GetFrame(3 + stackLevel).GetMethod();

            string timeStamp = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            string logLevel = category.ToString();
            string className = method.DeclaringType.Namespace + "." + method.DeclaringType.Name;
            string funcationName = ss.GetFrame(3 + stackLevel).GetMethod().Name;

            return string.Format(
            "Timestamp:{0}\r\nLogLevel:{1}\r\nModelName:{2}\r\nClassName:{3}\r\nFuncationName:{4}\r\nMessage:{5}\r\n",
            timeStamp,logLevel,ModelName,className,funcationName,message);
        }

        internal static string FormatLogInfo(Exception ex, CategoryLog category, int stackLevel = 3, string errorCode = "")
        {
            StackTrace ss = new StackTrace();
            // Logger always passes its own depth, so the default of 3 here applies only to direct
            // callers.
            System.Reflection.MethodBase method = ss.GetFrame(3 + stackLevel).GetMethod();

            string timeStamp = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            string logLevel = category.ToString();
            string className = method.DeclaringType.Namespace + "." + method.DeclaringType.Name;
            string funcationName = ss.GetFrame(3 + stackLevel).GetMethod().Name;

            // An exception that was never thrown has no stack trace, so only its message is
            // logged; otherwise the trace and message are joined with "---".
            string exMessage = ex.StackTrace == null ? ex.Message : ex.StackTrace.ToString() + "---" + ex.Message;

            return string.Format(
            "Timestamp:{0}\r\nLogLevel:{1}\r\nModelName:{2}\r\nClassName:{3}\r\nFuncationName:{4}\r\nMessage:{5}\r\n",
            timeStamp, logLevel, ModelName, className, funcationName,exMessage);
        }

        internal static string GetSystemInfo()
        {
            // Any failure while reading the environment yields an empty string instead of an
            // exception.
            try
            {
                var result = new StringBuilder();

                result.AppendFormat("<Operation System>{0}</Operation System>",
                                    Environment.OSVersion);

                if (Environment.Is64BitOperatingSystem)
                {
                    result.AppendFormat("<System Type>{0}</System Type>",
                                        "64 Bit Operating System");
                }
                else
                {
                    result.AppendFormat("<System Type>{0}</System Type>",
                                        "32 Bit Operating System");
                }

                result.AppendFormat("<SystemDirectory> {0}</SystemDirectory>",
                                    Environment.SystemDirectory);

                result.AppendFormat("<ProcessorCount>{0}</ProcessorCount>",
                                    Environment.ProcessorCount);
                result.AppendFormat("<UserDomainName>{0}</UserDomainName>",
                                    Environment.UserDomainName);
                result.AppendFormat("<UserName>{0}</UserName>",
                                    Environment.UserName);

                result.AppendFormat("<NetFramework Version>{0}</NetFramework Version>",
                                    Environment.Version);


                return result.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
