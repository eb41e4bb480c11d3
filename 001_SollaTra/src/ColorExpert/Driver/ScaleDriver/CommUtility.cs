/*
 * Wraps the shared Logger with three helpers that tag each entry with module name "Driver" and an
 * info, system or error category. Each helper swallows any exception raised while logging, so a
 * logging failure does not propagate into the scale drivers calling them.
 */
using System;
using SollaTra.Common.Log;
using SollaTra.Common.Utility;

namespace SollaTra.ColorExpert.Driver.ScaleDriver
{
    internal class CommUtility
    {
        internal static void WriteInfoLog(string message)
        {
            try
            {
                Logger.ModelName = "Driver";
                Logger.Write(message, CategoryLog.Info, 1);
            }
            catch
            {
            }
        }
        internal static void WriteSystemLog(string message)
        {
            try
            {
                Logger.ModelName = "Driver";
                Logger.Write(message, CategoryLog.System, 1);
            }
            catch
            {
            }
        }
        internal static void WriteErrorLog(Exception ex)
        {
            try
            {
                Logger.ModelName = "Driver";
                Logger.Write(ex, CategoryLog.Error, 1);
            }
            catch
            {
            }
        }
    }
}
