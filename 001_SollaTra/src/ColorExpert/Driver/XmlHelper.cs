/*
 * Shared XML helpers for the driver configuration. They cover loading a document with one
 * repair-and-retry step, writing a file straight through to disk, and creating a versioned root.
 * Typed get and set extensions for child elements fall back to a default value or skip the write
 * when an element is missing. Helpers also bump the root's Update and Version attributes, and set
 * object properties by name through reflection. Logging goes through WriteSystemLog and
 * WriteErrorLog, which swallow their own failures, so a logging problem does not disturb the
 * configuration code that calls them.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Linq.Expressions;
using System.IO;
using SollaTra.Common;
using SollaTra.Common.Log;
using SollaTra.Common.Utility;

namespace SollaTra.ColorExpert.Driver
{
    internal static class XmlHelper
    {
        /// <summary>
        /// At most two load attempts. The first failure, when isrepair is true, asks
        /// RestoreConfigFile to bring the file back and retries. Any further failure, or a failed
        /// restore, rethrows the original load exception to the caller.
        /// </summary>
        public static XDocument LoadXDocument(string filepath, bool isrepair = true)
        {
            XDocument xdoc = null;
            // Set before the restore call, so a second failure after a restore goes straight to
            // the rethrow instead of looping.
            bool loadflag = false;//加载文件失败标识，如果加载失败之后恢复文件时又加载文件失败则加载文件失败
            do
            {
                try
                {
                    xdoc = XDocument.Load(filepath);
                    break;
                }
                catch
                {
                    // Logged on every failed attempt, including the one that is then rethrown.
                    WriteSystemLog(string.Concat("Load file:[", filepath, "] failed."));
                    if (!loadflag && isrepair)
                    {
                        loadflag = true;
                        if (RestoreConfigFile(filepath))
                        {
                            // Goes back to the top of the loop to load the restored file; the loop
                            // ends either through break or through the rethrow.
                            continue;
                        }
                    }
                    // Bare throw keeps the original exception and its stack trace.
                    throw;
                }
            } while (true);

            return xdoc;
        }
        /// <summary>
        /// 保存Xml文件
        /// </summary>
        /// <param name="filepath">文件路径</param>
        public static void SaveXDocument(this XDocument xdoc, string filepath)
        {
            // FileMode.Create truncates an existing file. WriteThrough asks the OS to bypass its
            // write cache. FileShare.None keeps other handles out while the save runs.
            using (Stream stream = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None, 8192,
                FileOptions.WriteThrough))
            {
                xdoc.Save(stream);
            }
        }
        /// <summary>
        /// 创建xml
        /// </summary>
        /// <param name="rootname">根节点名称</param>
        /// <returns>xml对象</returns>
        public static XDocument CreateXDocument(string rootname)
        {
            // New roots start with Update at 0, which SetUpdateAttribute then raises by one on
            // each call.
            XDocument xdoc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement(rootname,
                    new XAttribute("Version", "2.0.0.0"),
                    new XAttribute("Update", 0)
                    )
                );

            return xdoc;
        }
        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="sfpath"></param>
        /// <param name="dfpath"></param>
        public static void CopyConfigFile(string sfpath, string dfpath)
        {
            using (FileStream sfs = new FileStream(sfpath, FileMode.Open, FileAccess.Read))
            {
                // An empty source leaves the destination untouched; it is not created or
                // truncated.
                if (sfs.Length > 0)
                {
                    using (FileStream dfs = new FileStream(dfpath, FileMode.Create, FileAccess.Write, FileShare.None, 8192,
                        FileOptions.WriteThrough))
                    {
                        // The buffer is sized to the whole source length, so the file is copied in
                        // one read and one write.
                        byte[] bs = new byte[sfs.Length];
                        sfs.Read(bs, 0, bs.Length);
                        dfs.Write(bs, 0, bs.Length);
                    }
                }
            }
        }

        /// <summary>
        /// 获得某个元素的子元素个数的值
        /// </summary>
        /// <param name="pxe"></param>
        /// <param name="key"></param>
        /// <param name="defvalue"></param>
        /// <returns></returns>
        public static string GetItemValue(this XElement pxe, string key, string defvalue)
        {
            string returnvalue = defvalue;
            if (pxe != null)
            {
                XElement xe = pxe.Element(key);
                if (xe != null)
                {
                    // A child that is present but empty yields "", not defvalue; only a missing
                    // parent or child falls back.
                    returnvalue = xe.Value;
                }
            }
            return returnvalue;
        }
        /// <summary>
        /// 获得某个元素的子元素个数的值
        /// </summary>
        /// <param name="pxe">节点元素</param>
        /// <param name="key">项目名称</param>
        /// <param name="defvalue">默认值</param>
        /// <returns></returns>
        public static int GetItemValue(this XElement pxe, string key, int defvalue)
        {
            int returnvalue = defvalue;
            if (pxe != null)
            {
                XElement xe = pxe.Element(key);
                if (xe != null)
                {
                    // Unlike the string overload, an empty child falls back to defvalue here.
                    if (!string.IsNullOrEmpty(xe.Value))
                    {
                        // Text that is not a valid integer makes int.Parse throw FormatException
                        // out of this method; no default is used in that case.
                        returnvalue = int.Parse(xe.Value);
                    }
                }
            }
            return returnvalue;
        }
        /// <summary>
        /// 获得某个元素的子元素个数的值
        /// </summary>
        /// <param name="pxe">节点元素</param>
        /// <param name="key">项目名称</param>
        /// <param name="defvalue">默认值</param>
        /// <returns></returns>
        public static double GetItemValue(this XElement pxe, string key, double defvalue)
        {
            double returnvalue = defvalue;
            if (pxe != null)
            {
                XElement xe = pxe.Element(key);
                if (xe != null)
                {
                    if (!string.IsNullOrEmpty(xe.Value))
                    {
                        // Conversion is delegated to LanguageLocal, which also receives -1 as its
                        // second argument.
                        returnvalue = LanguageLocal.ConvertStringToDoubleWithEn(xe.Value, -1);
                    }
                }
            }
            return returnvalue;
        }
        /// <summary>
        /// 获得某个元素的子元素个数的值
        /// </summary>
        /// <param name="pxe">节点元素</param>
        /// <param name="key">项目名称</param>
        /// <param name="defvalue">默认值</param>
        /// <returns></returns>
        public static DateTime GetItemValue(this XElement pxe, string key, DateTime defvalue)
        {
            // Same fallback rules as the int overload: missing or empty gives defvalue, and other
            // text goes to LanguageLocal for conversion.
            DateTime returnvalue = defvalue;
            if (pxe != null)
            {
                XElement xe = pxe.Element(key);
                if (xe != null)
                {
                    if (!string.IsNullOrEmpty(xe.Value))
                    {
                        returnvalue = LanguageLocal.ConvertStringToDateTimeWithEn(xe.Value);
                    }
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// 获得某个元素下面的属性值
        /// </summary>
        /// <param name="pxe"></param>
        /// <param name="key"></param>
        /// <param name="defvalue"></param>
        /// <returns></returns>
        public static string GetAttributeValue(this XElement pxe, string key, string defvalue)
        {
            // Reads an attribute, not a child element; an empty attribute value is returned as "".
            string returnvalue = defvalue;
            if (pxe != null)
            {
                XAttribute xe = pxe.Attribute(key);
                if (xe != null)
                {
                    returnvalue = xe.Value;
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// 设置某个元素的子元素的值
        /// </summary>
        /// <param name="pxe"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SetItemValue(this XElement pxe, string key, string value, bool addflag = false)
        {
            // The result only reports whether pxe was non-null, not whether anything was written.
            bool retflag = false;
            if (pxe != null)
            {
                XElement xe = pxe.Element(key);
                if (xe != null)
                {
                    // A null value is stored as an empty element rather than removing it.
                    xe.Value = value != null ? value : "";
                }
                else
                {
                    // Without addflag a missing child is left missing, yet the method still
                    // returns true.
                    if (addflag)
                    {
                        xe = new XElement(key, value != null ? value : "");
                        pxe.Add(xe);
                    }
                }
                retflag = true;
            }
            return retflag;
        }
        /// <summary>
        /// 设置某个元素的子元素的值
        /// </summary>
        /// <param name="pxe">节点元素</param>
        /// <param name="key">设置项目</param>
        /// <param name="value">设置值</param>
        /// <returns></returns>
        public static bool SetItemValue(this XElement pxe, string key, int value, bool addflag = false)
        {
            // Same rules as the string overload; the value is written with ToString() under the
            // current culture.
            bool retflag = false;
            if (pxe != null)
            {
                XElement xe = pxe.Element(key);
                if (xe != null)
                {
                    xe.Value = value.ToString();
                }
                else
                {
                    if (addflag)
                    {
                        xe = new XElement(key, value.ToString());
                        pxe.Add(xe);
                    }
                }
                retflag = true;
            }
            return retflag;
        }
        /// <summary>
        /// 设置某个元素的子元素的值
        /// </summary>
        /// <param name="pxe">节点元素</param>
        /// <param name="key">设置项目</param>
        /// <param name="value">设置值</param>
        /// <returns></returns>
        public static bool SetItemValue(this XElement pxe, string key, double value, bool addflag = false)
        {
            bool retflag = false;
            if (pxe != null)
            {
                XElement xe = pxe.Element(key);
                if (xe != null)
                {
                    // Doubles are written through LanguageLocal, matching the conversion the
                    // double GetItemValue uses when reading.
                    xe.Value = LanguageLocal.ConvertDoubleToStringWithEn(value, -1);
                }
                else
                {
                    if (addflag)
                    {
                        xe = new XElement(key, LanguageLocal.ConvertDoubleToStringWithEn(value, -1));
                        pxe.Add(xe);
                    }
                }
                retflag = true;
            }
            return retflag;
        }
        /// <summary>
        /// 设置某个元素的子元素的值
        /// </summary>
        /// <param name="pxe">节点元素</param>
        /// <param name="key">设置项目</param>
        /// <param name="value">设置值</param>
        /// <returns></returns>
        public static bool SetItemValue(this XElement pxe, string key, DateTime value, bool addflag = false)
        {
            bool retflag = false;
            if (pxe != null)
            {
                XElement xe = pxe.Element(key);
                if (xe != null)
                {
                    // Dates are written with LanguageLocal's short date form, which the DateTime
                    // GetItemValue reads back.
                    xe.Value = LanguageLocal.ConvertDateTimeToShortStringWithEn(value);
                }
                else
                {
                    if (addflag)
                    {
                        xe = new XElement(key, LanguageLocal.ConvertDateTimeToShortStringWithEn(value));
                        pxe.Add(xe);
                    }
                }
                retflag = true;
            }
            return retflag;
        }
        /// <summary>
        /// 设置某个类属性的值
        /// </summary>
        /// <param name="propertyclass"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SetPropertyValue(this object propertyclass, string key, string value)
        {
            // Returns false only when no public property with that name exists; other problems are
            // logged and still return true.
            bool retflag = true;
            Type propertyclasstype = propertyclass.GetType();
            try
            {
                WriteSystemLog("Class Name : " + propertyclasstype.Name + "; Property Name : " + key + "; Set Property Value : " + value);
                // Looks up a public instance property by exact name.
                var pi = propertyclasstype.GetProperty(key);
                if (null == pi)
                {
                    WriteSystemLog("This property is not exist!");
                    retflag = false;
                }
                else
                {
                    // Handles string, int, double, DateTime and enum types; for any other type
                    // nothing is set and only a log line is written.
                    if (pi.PropertyType == typeof(string))
                    {
                        pi.SetValue(propertyclass, value, null);
                    }
                    else if (pi.PropertyType == typeof(int))
                    {
                        pi.SetValue(propertyclass, int.Parse(value), null);
                    }
                    else if (pi.PropertyType == typeof(double))
                    {
                        pi.SetValue(propertyclass, LanguageLocal.ConvertStringToDoubleWithEn(value, -1), null);
                    }
                    else if (pi.PropertyType == typeof(DateTime))
                    {
                        pi.SetValue(propertyclass, LanguageLocal.ConvertStringToDateTimeWithEn(value), null);
                    }
                    else if (pi.PropertyType.BaseType == typeof(Enum))
                    {
                        // Enum.Parse accepts a member name or a numeric string.
                        pi.SetValue(propertyclass, Enum.Parse(pi.PropertyType, value), null);
                    }
                    else
                    {
                        WriteSystemLog("This property type[" + pi.PropertyType.Name + "] is not in defined types!");
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse or set errors end up here and are logged, and retflag keeps its initial
                // true value.
                WriteErrorLog(ex);
            }

            return retflag;
        }

        /// <summary>
        /// 更新修改属性
        /// </summary>
        /// <param name="xdoc">xml对象</param>
        /// <param name="addflag">无属性时创建</param>
        /// <returns></returns>
        public static bool SetUpdateAttribute(this XDocument xdoc, bool addflag = false)
        {
            // Stays false when the document or root is null, or when the existing Update value is
            // not an integer.
            bool retflag = false;
            try
            {
                if (xdoc != null && xdoc.Root != null)
                {
                    var xa = xdoc.Root.Attribute("Update");
                    if (xa != null)
                    {
                        // Example: Update="3" becomes 4. A non-numeric value makes int.Parse
                        // throw, the empty catch absorbs it, and the method returns false.
                        xa.SetValue(int.Parse(xa.Value) + 1);
                    }
                    else
                    {
                        if (addflag)
                        {
                            // A missing attribute is created with 1, the value a 0 would have
                            // after one bump.
                            xa = new XAttribute("Update", 1);
                            xdoc.Root.Add(xa);
                        }
                    }
                    retflag = true;
                }
            }
            catch
            {
            }
            return retflag;
        }
        /// <summary>
        /// 更新修改版本
        /// </summary>
        /// <param name="xdoc">xml文档</param>
        /// <param name="version">当前版本</param>
        /// <param name="addflag">无属性时创建</param>
        /// <returns></returns>
        public static bool SetUpdateAttribute(this XDocument xdoc, string version, bool addflag = false)
        {
            bool retflag = false;
            try
            {
                if (xdoc != null && xdoc.Root != null)
                {
                    // Version is written before Update is read. If the Update parse then throws,
                    // the new version stays in the document although the method returns false.
                    var xa = xdoc.Root.Attribute("Version");
                    if (xa != null)
                    {
                        xa.SetValue(version);
                    }
                    else
                    {
                        if (addflag)
                        {
                            xa = new XAttribute("Version", version);
                            xdoc.Root.Add(xa);
                        }
                    }
                    var xb = xdoc.Root.Attribute("Update");
                    if (xb != null)
                    {
                        // Increments exactly as the single-argument overload does.
                        xb.SetValue(int.Parse(xb.Value) + 1);
                    }
                    else
                    {
                        if (addflag)
                        {
                            xb = new XAttribute("Update", 1);
                            xdoc.Root.Add(xb);
                        }
                    }
                    retflag = true;
                }
            }
            catch
            {
            }
            return retflag;
        }
        /// <summary>
        /// 写系统日志
        /// </summary>
        public static void WriteSystemLog(string message)
        {
            try
            {
                // The module name is set before every write, because Logger is shared and other
                // callers may have changed it.
                Logger.ModelName = "Driver";
                Logger.Write(message, CategoryLog.System, 0x01);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 写错误日志
        /// </summary>
        public static void WriteErrorLog(Exception ex)
        {
            try
            {
                // Same pattern as WriteSystemLog, but the exception object is logged under the
                // error category.
                Logger.ModelName = "Driver";
                Logger.Write(ex, CategoryLog.Error, 0x01);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 恢复配置文件
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private static bool RestoreConfigFile(string filepath)
        {
            // Stays false when no restore callback is registered or when the callback throws.
            bool retflag = false;

            try
            {
                if (SollaTra.ColorExpert.Driver.Config.Configuration.RestoreConfigFunc != null)
                {
                    // Only the position of the last backslash in AppUserDataPath is used, as an
                    // index into filepath. This assumes filepath starts with that same directory
                    // prefix.
                    int position = SollaTra.ColorExpert.Driver.Config.Configuration.AppUserDataPath.LastIndexOf('\\');
                    // Example: AppUserDataPath "D:\App\Data" has its last backslash at index 6, so
                    // filepath "D:\App\Data\x.xml" becomes "Data\x.xml".
                    string restorefilepath = filepath.Substring(position + 1);
                    // The callback's result decides whether LoadXDocument retries the load.
                    retflag = SollaTra.ColorExpert.Driver.Config.Configuration.RestoreConfigFunc(restorefilepath);
                }
            }
            catch
            {
            }

            return retflag;
        }
    }
}
