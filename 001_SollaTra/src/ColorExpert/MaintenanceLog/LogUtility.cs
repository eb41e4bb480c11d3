/*
 * Writes a failure message, then its exception, to the shared Logger as errors after setting its
 * module name to "Tint".
 */
using System;
using SollaTra.Common.Utility;
using SollaTra.Common.Log;

namespace SollaTra.ColorExpert.MaintenanceLog
{
    internal static class LogUtility
    {
        public static void WriteLog(string message, Exception ex)
        {
            Logger.ModelName = "Tint";
            Logger.Write(message, CategoryLog.Error);
            Logger.Write(ex, CategoryLog.Error);
        }
    }
}
