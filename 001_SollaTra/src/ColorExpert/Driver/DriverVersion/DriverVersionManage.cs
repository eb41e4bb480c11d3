/*
 * Exposes fixed driver version, package and beta-flag values as read-only static properties backed
 * by private fields that nothing in this class changes.
 */
namespace SollaTra.ColorExpert.Driver.DriverVersion
{
    internal static class DriverVersionManage
    {

        /// <summary>
        /// 版本信息
        /// </summary>
        private static string driverversion = "3.2.20.78510";
        private static string driverpack = "";
        private static bool isbetaversion = true;
        public static string DriverVersion { get { return driverversion; } }
        public static string DriverPack { get { return driverpack; } }

        /// <summary>
        /// 是否是内测版（会显示链路信息）
        /// </summary>
        public static bool IsBetaVersion { get { return isbetaversion; } }
    }



}
