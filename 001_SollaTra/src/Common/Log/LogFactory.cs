/*
 * Creates an external log listener by loading an assembly by name and instantiating a type inside
 * it through reflection, cast to ILog.
 */
using System.Reflection;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 共通日志控件工厂
    /// </summary>
    internal class LogFactory
    {
        public static ILog CreateLogListener(string className, string logAssemblyName)
        {
            const string DATA_ACCESS_CLASS_NAME = "DataBaseLog";
            return LoadInstance<ILog>(DATA_ACCESS_CLASS_NAME, logAssemblyName);
        }

        /// <summary>
        /// 反射方式生产实例
        /// </summary>
        private static T LoadInstance<T>(string className, string dataAccessAssemblyName)
        {
            string assemblyFile = dataAccessAssemblyName;
            // The full type name is the assembly name plus the fixed class name, so assembly
            // "X.Log" gives "X.Log.DataBaseLog"; if no such type exists, CreateInstance returns
            // null.
            string dataAccessClassName = string.Format("{0}.{1}", assemblyFile, className);
            Assembly asb = Assembly.Load(assemblyFile);

            return (T)asb.CreateInstance(dataAccessClassName);
        }
    }
}
