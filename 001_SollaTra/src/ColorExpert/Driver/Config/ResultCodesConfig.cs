/*
 * Maps source result codes to new codes, using a table read once from the result codes XML file
 * through a lazily created single instance guarded by a lock. GetNewCode handles empty input and
 * "0" itself and looks other codes up in the table. Codes that are not in the table pass through
 * unchanged. If the file cannot be read, the table holds one built-in mapping instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    /// <summary>
    /// 代码转换
    /// </summary>
    internal class ResultCodesConfig
    {
        /// <summary>
        /// 源驱动器代码
        /// 使用位 8
        /// </summary>
        private struct ResultCode
        {
            public string SourceCode;                                       //SourceCode	8	源驱动器代码
            /// <summary>
            /// 驱动器代码 驱动器下一桶任务状态 数据库中的设置项 为了代码能在控制端接收而已，不用进行其它操作就能在控制端窗口弹出提示
            /// 使用位 2
            /// </summary>
            public string NewCode;                                          //NewCode		2	驱动器代码 驱动器下一桶任务状态 数据库中的设置项 为了代码能在控制端接收而已，不用进行其它操作就能在控制端窗口弹出提示
            /// <summary>
            /// 说明
            /// </summary>
            public string Comment;                                          //Comment			说明
        }

        /// <summary>
        /// Static, so one lock guards creation of the single instance for all threads.
        /// </summary>
        private static object lockobj = new object();                       //颜色码转换关系集合锁对象
        private static ResultCodesConfig _resultcodesconfig;                //颜色码转换关系集合对象

        /// <summary>
        /// 代码转换关系集合
        /// </summary>
        private List<ResultCode> _resultcodeset;

        /// <summary>
        /// 色码转换关系集合构造函数
        /// </summary>
        private ResultCodesConfig()
        {
            // Runs once per process, from inside the lock in Instance; the table is not reloaded
            // afterwards.
            LoadResultCodes();
        }

        /// <summary>
        /// 获取颜色码转换关系集合实例
        /// </summary>
        public static ResultCodesConfig Instance
        {
            get
            {
                lock (lockobj)
                {
                    // Checked inside the lock, so two threads that arrive together still create
                    // only one instance.
                    if (_resultcodesconfig == null)
                    {
                        _resultcodesconfig = new ResultCodesConfig();
                    }
                }
                return _resultcodesconfig;
            }
        }
        /// <summary>
        /// 根据错误码获取正确码
        /// </summary>
        /// <param name="sourcecode">源码</param>
        /// <returns>目标码</returns>
        public string GetNewCode(string sourcecode)
        {
            string destcode = sourcecode;
            // Null or empty input gives "1" without consulting the table.
            if (string.IsNullOrEmpty(sourcecode))
            {
                destcode = "1";
            }
            else if (sourcecode == "0")
            {
                // "0" is returned as "0" even if the table holds a row for "0".
                destcode = "0";
            }
            else
            {
                if (_resultcodeset != null && _resultcodeset.Exists(s => s.SourceCode == sourcecode))
                {
                    // If several rows share a source code, the first row in file order wins. For
                    // example, with only the fallback row loaded, "E0209011" gives "34".
                    destcode = _resultcodeset.First(s => s.SourceCode == sourcecode).NewCode;
                }
            }

            // A non-empty code with no matching row comes back unchanged.
            return destcode;
        }
        /// <summary>
        /// 加载颜色码对照
        /// </summary>
        private void LoadResultCodes()
        {
            try
            {
                var xdoc = XmlHelper.LoadXDocument(Configuration.ResultCodesName);
                // An element that lacks a SourceCode or NewCode child takes the same values as the
                // fallback row below, so incomplete rows behave like that mapping.
                _resultcodeset = xdoc.Root.Elements("ResultCode").Select(s =>
                    new ResultCode()
                    {
                        SourceCode = XmlHelper.GetItemValue(s, "SourceCode", "E0209011"),
                        NewCode = XmlHelper.GetItemValue(s, "NewCode", "34"),
                        Comment = XmlHelper.GetItemValue(s, "Comment", "")
                    }).ToList();
            }
            catch (Exception ex)
            {
                // Any failure while loading or reading the file leaves exactly one mapping, so
                // lookups still work after an error.
                _resultcodeset = new List<ResultCode>();
                _resultcodeset.Add(new ResultCode() { SourceCode = "E0209011", NewCode = "34", Comment = "" });
                XmlHelper.WriteErrorLog(ex);
            }
        }
    }
}
