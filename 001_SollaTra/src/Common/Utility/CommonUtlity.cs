/*
 * Static helpers shared across the application. It converts label measurements between
 * millimetres, inches and screen pixels using the live display DPI, and builds a machine
 * fingerprint from WMI hardware queries plus a network adapter address, hashed with MD5 and cached
 * in static fields. It also encrypts strings with DES, Triple DES, AES and XOR, and does small
 * conversions for colours, dates, versions, registry values and batch strings. When
 * GetLocalGuidID_NoMac runs first, it stores the raw hardware string in noMacId, and
 * GetLocalGuidID then reuses that string instead of querying WMI again. Many methods swallow
 * exceptions and return a fallback value instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;

namespace SollaTra.Common.Utility
{
    /// <summary>
    /// Declared static and non-nested because several members here are extension methods:
    /// ShowDialog, both ToMd5 overloads, ToRGB, VersionToInt and ToUniqueCode.
    /// </summary>
    internal static class CommonUtlity
    {
        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int Index);

        /// <summary>
        /// Raw, unhashed concatenation of CPU, board and disk IDs, written by GetLocalGuidID_NoMac.
        /// While it is empty, GetLocalGuidID runs its own WMI queries.
        /// </summary>
        private static string noMacId = string.Empty;
        /// <summary>
        /// Cache behind LocalId_NoMac. An empty value means it has not been computed yet.
        /// </summary>
        private static string localId_NoMac = string.Empty;
        /// <summary>
        /// Cache behind LocalId. An empty value means it has not been computed yet.
        /// </summary>
        private static string localId = string.Empty;

        /// <summary>
        ///  获取不带MacAddress的本机唯一标识（存储为64位）
        /// </summary>
        public static string LocalId_NoMac
        {
            // Computed on first read with the default ver of 2, so the cached value is the
            // unhashed cpu + disk model + board string rather than an MD5. Reading this first also
            // fills noMacId, which LocalId then reuses.
            get
            {
                if (string.IsNullOrEmpty(localId_NoMac))
                {
                    localId_NoMac = GetLocalGuidID_NoMac();
                }

                return localId_NoMac;
            }
        }

        /// <summary>
        /// 获取本机唯一标识（存储为128位）
        /// </summary>
        public static string LocalId
        {
            // Computed on first read with bit = 32, giving the full 32-character uppercase MD5 of
            // the hardware string plus the MAC address. Both paths inside GetLocalGuidID build the
            // same cpu + board + disk + mac string, so the result does not depend on whether
            // LocalId_NoMac was read first.
            get
            {
                if (string.IsNullOrEmpty(localId))
                {
                    localId = GetLocalGuidID();
                }

                return localId;
            }
        }

        #region Label单位转换

        /// <summary>
        /// xy selects the axis: 0 uses horizontal DPI and any other value uses vertical DPI. For
        /// example, 25.4 mm at 96 DPI is 1 inch, which gives 96 px.
        /// </summary>
        public static int UnitToPixel(LabelUnit unit, double value, int xy)
        {
            switch (unit)
            {
                case LabelUnit.Millimeter:
                    return MillimeterToPixel(value, xy);
                case LabelUnit.Inch:
                    return InchToPixel(value, xy);
                // Any other unit is taken as pixels already, and the fraction is truncated rather
                // than rounded, so 12.7 becomes 12.
                default:
                    return (int)value;
            }
        }

        /// <summary>
        /// Inverse of UnitToPixel. Unknown units return the value unchanged, and millimetre and
        /// inch results come back rounded to 2 and 4 decimals.
        /// </summary>
        public static double PixelToUnit(LabelUnit unit, double value, int xy)
        {
            switch (unit)
            {
                case LabelUnit.Millimeter:
                    return PixelToMillimeter(value, xy);
                case LabelUnit.Inch:
                    return PixelToInch(value, xy);
                default:
                    return value;
            }
        }

        /// <summary>
        /// 英寸毫米转换，1英寸=25.4毫米
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double InchToMillimeter(double value)
        {
            return 25.4 * value;
        }

        /// <summary>
        /// 英寸像素转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="xy"></param>
        /// <returns></returns>
        public static int InchToPixel(double value, int xy)
        {
            // value is in inches but is passed through the millimetre converter, which divides by
            // 25.4. Multiplying by 25.4 cancels that, leaving value × DPI, rounded once. For
            // example, 2 in at 96 DPI gives 2/25.4 × 96 = 7.559…, and × 25.4 = 192 px.
            return (int)Math.Round(25.4 * MillimeterToPixeld(value, xy), 0);
        }

        /// <summary>
        /// 毫米英寸转换，1英寸=25.4毫米
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double MillimeterToInch(double value)
        {
            return value / 25.4;
        }

        /// <summary>
        /// 毫米像素转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="xy"></param>
        /// <returns></returns>
        public static double MillimeterToPixeld(double value, int xy)
        {
            // A throwaway Panel supplies a window handle so that Graphics.FromHwnd can report the
            // display DPI. Both are disposed on return, and each call creates a new control. The
            // result is left unrounded so that InchToPixel rounds only once.
            using (Panel p = new Panel())
            using (Graphics g = Graphics.FromHwnd(p.Handle))
            {
                if (xy == 0)
                {
                    return MillimeterToInch(value) * g.DpiX;
                }
                else
                {
                    return MillimeterToInch(value) * g.DpiY;
                }
            }
        }

        /// <summary>
        /// Same DPI lookup as MillimeterToPixeld, but rounded to whole pixels. For example, 10 mm
        /// at 96 DPI gives 10/25.4 × 96 = 37.795, which rounds to 38.
        /// </summary>
        public static int MillimeterToPixel(double value, int xy)
        {
            using (Panel p = new Panel())
            using (Graphics g = Graphics.FromHwnd(p.Handle))
            {
                if (xy == 0)
                {
                    return (int)Math.Round(MillimeterToInch(value) * g.DpiX, 0);
                }
                else
                {
                    return (int)Math.Round(MillimeterToInch(value) * g.DpiY, 0);
                }
            }
        }

        /// <summary>
        /// 像素英寸转换
        /// </summary>
        /// <param name="value">像素个数</param>
        /// <param name="xy">0:水平 1:竖直</param>
        /// <returns></returns>
        public static double PixelToInch(double value, int xy)
        {
            // Goes through PixelToMillimeter, which has already rounded to 2 decimals, so the
            // 4-decimal inch result carries that earlier rounding. For example, 96 px at 96 DPI
            // gives 25.40 mm, which becomes 1.0000 in.
            return Math.Round(PixelToMillimeter(value, xy) / 25.4, 4);
        }

        /// <summary>
        /// 像素毫米转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="xy"></param>
        /// <returns></returns>
        public static double PixelToMillimeter(double value, int xy)
        {
            // Pixels ÷ DPI gives inches, then × 25.4 gives mm, rounded to 2 decimals. For example,
            // 100 px at 96 DPI is 1.041667 in, which becomes 26.4583 and is returned as 26.46.
            using (Panel p = new Panel())
            using (Graphics g = Graphics.FromHwnd(p.Handle))
            {
                if (xy == 0)
                {
                    return Math.Round(InchToMillimeter(value / g.DpiX), 2);
                }
                else
                {
                    return Math.Round(InchToMillimeter(value / g.DpiY), 2);
                }
            }
        }
        #endregion


        #region 获取产品对应的注册KEY

        /// <summary>
        /// 获取产品对应的注册KEY值
        /// </summary>
        /// <param name="sp"></param>
        /// <returns></returns>
        public static string GetProductRegisterKey(SollaTraProduct sp)
        {
            // Maps each product enum value to a fixed code string. Several listed products and any
            // value not listed return the empty string, so callers must treat "" as having no key.
            var regKey = "";
            switch (sp)
            {
                case SollaTraProduct.AutoPaint:
                    regKey = "";
                    break;
                case SollaTraProduct.AutoPaint2:
                    regKey = "102";
                    break;
                case SollaTraProduct.AutoPaintLab:
                    regKey = "112";
                    break;
                case SollaTraProduct.ColorCloud:
                    regKey = "122";
                    break;
                case SollaTraProduct.ColorExpert:
                    regKey = "";
                    break;
                case SollaTraProduct.ColorExpert4:
                    regKey = "004";
                    break;
                case SollaTraProduct.ColorExpertLab:
                    regKey = "011";
                    break;
                case SollaTraProduct.ColorExpertDuFang:
                    regKey = "Z91";
                    break;
                case SollaTraProduct.ColorLink:
                    regKey = "";
                    break;
                case SollaTraProduct.InkExpert:
                    regKey = "201";
                    break;
                case SollaTraProduct.FillingExpert:
                    regKey = "211";
                    break;
                case SollaTraProduct.FactoryColor:
                    regKey = "FC";
                    break;
                case SollaTraProduct.FactoryColor2:
                    regKey = "302";
                    break;
                case SollaTraProduct.FactoryLab:
                    regKey = "312";
                    break;
                case SollaTraProduct.DyeingExpert:
                    regKey = "401";
                    break;
                case SollaTraProduct.FormulaExpert:
                    regKey = "Z11";
                    break;
                case SollaTraProduct.ColorLink3:
                    regKey = "503";
                    break;
                case SollaTraProduct.MaterialTrace:
                    regKey = "Z21";
                    break;
                case SollaTraProduct.MultColorPaint:
                    regKey = "Z31";
                    break;
                case SollaTraProduct.SopManager:
                    regKey = "Z32";
                    break;
                default:
                    break;
            }

            return regKey;
        }
        #endregion


        /// <summary>
        /// 设置显示对话框的窗体
        /// </summary>
        /// <param name="window"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool? ShowDialog(this Window window, FrameworkElement element)
        {
            // Extension method that walks up the logical Parent chain from element until it
            // reaches a Window, then makes that window the dialog's Owner. Any exception during
            // this is ignored and the dialog opens without an owner. One example is a parent that
            // is not a FrameworkElement, which fails the cast.
            try
            {
                if (element != null)
                {
                    while (!(element is Window))
                    {
                        // Required because `null is Window` is false, so without this check the
                        // loop would dereference null once the chain ends. After the break,
                        // element is null and the Owner is left unset.
                        if (element == null)
                        {
                            break;
                        }
                        element = (FrameworkElement)element.Parent;
                    }

                    if (element != null)
                    {
                        window.Owner = (Window)element;
                    }
                }
            }
            catch
            {
                //没有关系直接使用默认值（默认是只所属桌面）
            }

            // Blocks until the dialog closes and passes on WPF's true, false or null result.
            return window.ShowDialog();
        }

        /// <summary>
        /// 获取配方备份路径
        /// </summary>
        /// <returns></returns>
        public static string GetSollaTraBackupPath(SollaTraProduct product)
        {
            // The backup folder defaults to drive C. It switches to D only when a D root exists
            // and is a fixed disk, so removable or network D drives are ignored. The subfolder is
            // the enum member name; an undefined enum value gives a null name, and the path
            // becomes the root folder alone.
            var dataPath = "c:\\santintbackup\\" + Enum.GetName(typeof(SollaTraProduct), product);
            var pPath = "c:\\santintbackup\\";
            try
            {
                // An exception from this drive probe is not caught here. The finally block still
                // creates the chosen folder, and the exception then reaches the caller.
                DriveInfo dr = new DriveInfo("d");
                if (Directory.Exists("d:\\") && dr.DriveType == DriveType.Fixed)
                {
                    dataPath = "d:\\santintbackup\\" + Enum.GetName(typeof(SollaTraProduct), product);
                    pPath = "d:\\santintbackup\\";
                }
            }
            finally
            {
                // Runs whichever branch was taken above. Failures to create the folder or change
                // its attributes are swallowed, so the returned path may not exist on disk.
                try
                {
                    if (!Directory.Exists(dataPath))
                    {
                        Directory.CreateDirectory(dataPath);
                    }

                    DirectoryInfo di = new DirectoryInfo(pPath);
                    // Assigning the attribute replaces every existing attribute with Hidden alone.
                    // It applies to the shared parent folder, not to the product subfolder.
                    di.Attributes = FileAttributes.Hidden; //修改属性为隐藏
                    di.Refresh();
                }
                catch { }
            }
            return dataPath;
        }

        /// <summary>
        /// 获取当前目录下已经安装的语言包
        /// </summary>
        /// <param name="path"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetLanguages(string path, string suffix)
        {
            // suffix is used as the Directory.GetFiles search pattern, so it must be a wildcard
            // form. Only the top folder is scanned, and a missing path throws to the caller. Keys
            // are file names without their extension.
            Dictionary<string, string> dicLanguage = new Dictionary<string, string>();
            foreach (var file in Directory.GetFiles(path, suffix, SearchOption.TopDirectoryOnly))
            {
                var filename = Path.GetFileNameWithoutExtension(file);
                // The "ntv" file name is skipped regardless of case.
                if (filename.ToLower() == "ntv") continue;
                try
                {
                    // When display-name lookup fails, or when Add meets a duplicate key, the file
                    // is silently skipped, so the first file with a given name wins.
                    dicLanguage.Add(filename, LanguageLocal.GetLanguageDisplayName(filename));
                }
                catch { }
            }
            return dicLanguage;
        }

        /// <summary>
        /// 获取当前语言，未安装对应语言包时使用en-US
        /// </summary>
        /// <param name="path"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static string GetCurrentLanguage(string path, string suffix)
        {
            // The culture name must exactly match an installed file name in this case-sensitive
            // dictionary. For example, culture "fr-FR" with only an "fr" file falls back to
            // "en-US". "en-US" is returned even when no en-US file exists.
            var currentLanguage = LanguageLocal.CurrentCultureInfo.Name;
            var dicLanguage = GetLanguages(path, suffix);
            if (!dicLanguage.ContainsKey(currentLanguage)) currentLanguage = "en-US";
            return currentLanguage;
        }

        /// <summary>
        /// 检查是否有新版本
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static FileInformation GetFileAttributes(string filename)
        {
            FileStream fs = null;
            // IsExist is set before anything is read. For a missing file, reading Length throws,
            // and the remaining fields keep their defaults.
            FileInformation info = new FileInformation();
            if (!File.Exists(filename))
            {
                info.IsExist = false;
            }
            else
            {
                info.IsExist = true;
            }

            try
            {
                FileInfo f = new FileInfo(filename);
                info.CreatetionTime = f.CreationTimeUtc;
                info.LastWriteTime = f.LastWriteTimeUtc;
                info.Length = f.Length;
                info.Version = "";
                info.UpdateNum = 0;
                // The stream is opened with FileAccess.Read. An open or hash failure lands in the
                // outer catch, which closes the stream if it was created.
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                info.HashCode = ComputeFileHash(fs);
                try
                {
                    var updateIndex = 0;
                    // Hashing read the stream to its end, so it must be rewound before the XML
                    // parse or the parser would see no data.
                    fs.Seek(0, SeekOrigin.Begin);
                    using (XmlReader xmlFile = XmlReader.Create(fs))
                    {
                        XDocument doc = XDocument.Load(xmlFile);

                        // The root element must have a Version attribute. If it is missing, or the
                        // file is not XML, the inner catch leaves Version as "" and UpdateNum as 0
                        // but keeps the hash already computed.
                        info.Version = doc.Root.Attribute("Version").Value;
                        // Update is optional. If it is absent or does not parse, UpdateNum stays
                        // 0.
                        if (doc.Root.Attribute("Update") != null)
                        {
                            int.TryParse(doc.Root.Attribute("Update").Value, out updateIndex);
                        }
                        info.UpdateNum = updateIndex;
                        fs.Close();
                    }
                }
                catch
                {
                    if (fs != null) fs.Close();
                }

            }
            catch
            {
                if (fs != null) fs.Close();
            }

            return info;
        }

        /// <summary>
        /// 文件的MD5摘要算法
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static string ComputeFileHash(System.IO.FileStream fs)
        {
            string hashCode = string.Empty;
            try
            {
                // MD5 runs over the stream from its current position to the end. The digest is
                // written as 32 lowercase hex characters, unlike ToMd5, which writes uppercase.
                // Any error returns the empty string.
                System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                byte[] hash = md5.ComputeHash(fs);
                md5.Clear();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));

                }
                hashCode = sb.ToString();
            }
            catch { }
            return hashCode;
        }


        /// <summary>
        /// 生成随机数
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static int GetRandomNumber(int num)
        {
            // num is a digit count, so max = 10^num − 1. For example, num = 4 gives max 9999, and
            // the remainder below yields 0…9998. A num of 0 or less gives max ≤ 0, and the method
            // returns 0.
            int max = ((int)Math.Pow(10, num)) - 1;
            if (max <= 0) return 0;
            byte[] bytes = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            // The four random bytes are read as an unsigned integer and reduced modulo max, so the
            // result is always non-negative and below max.
            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)max);
        }

        /// <summary>
        /// 生成更稳定的随机种子
        /// </summary>
        /// <returns></returns>
        public static int GetRandomSeed()
        {
            // Four cryptographically random bytes are read as a signed Int32, so the seed can be
            // any Int32 value, including a negative one.
            byte[] bytes = new byte[4];
            var rngCsp = new RNGCryptoServiceProvider();
            rngCsp.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// 获取本机唯一标识（存储为64位）
        /// </summary>
        /// <returns></returns>
        public static string GetLocalGuidID_NoMac(int ver = 2)
        {
            // Fallback value used if an exception occurs before v1 is reassigned. Each WMI getter
            // already catches its own errors and returns a fixed fallback, so this catch is
            // reached rarely.
            var v1 = "sollatra";
            try
            {
                // When ver > 2, the result is the uppercase MD5 of cpu + board + disk, and noMacId
                // receives the raw string.
                if (ver > 2)
                {
                    var cpuId = GetCPUID();
                    var diskId = GetHardDiskID();
                    var baseId = GetBaseBoardID();
                    v1 = cpuId + baseId + diskId;
                    noMacId = v1;

                    return v1.ToMd5();
                }
                else
                {
                    // When ver ≤ 2, noMacId still receives cpu + board + disk in that order. The
                    // returned value is instead the unhashed cpu + first-disk model + board
                    // string, which uses GetHardDiskIDForCE2 and puts the parts in a different
                    // order.
                    var cpuId = GetCPUID();
                    var diskId = GetHardDiskID();
                    var diskIdB = GetHardDiskIDForCE2();
                    var baseId = GetBaseBoardID();
                    noMacId = cpuId + baseId + diskId;
                    v1 = cpuId + diskIdB + baseId;
                }
            }
            catch
            {
                // When ver > 2, the catch hashes whatever v1 holds at that point. When ver ≤ 2, it
                // returns a fixed constant string, so every failing machine gets the same ID.
                if (ver > 2)
                {
                    return v1.ToMd5();
                }
                else
                {
                    return "SollatraSollatraSollatra";
                }
            }
            return v1;
        }

        /// <summary>
        /// 获取本机唯一标识（存储为16位、32位）16（8-24）
        /// </summary>
        /// <returns></returns>
        public static string GetLocalGuidID(int bit = 32)
        {
            // Same fallback rule as GetLocalGuidID_NoMac: the catch below hashes this initial
            // literal if the failure happens before v1 is set.
            var v1 = "sollatra";
            try
            {

                // When GetLocalGuidID_NoMac has already run, the cached hardware string is reused
                // and only the MAC address is queried. Both paths concatenate cpu + board + disk +
                // mac.
                if (string.IsNullOrEmpty(noMacId))
                {
                    var cpuId = GetCPUID();
                    var diskId = GetHardDiskID();
                    var baseId = GetBaseBoardID();
                    var macid = GetMacAddress();

                    v1 = cpuId + baseId + diskId + macid;
                }
                else
                {
                    var macid = GetMacAddress();
                    v1 = noMacId + macid;
                }


                // bit 16 keeps characters 8 to 23 of the 32-character hash, the middle 16 hex
                // digits. Any other value returns all 32.
                if (bit == 16)
                {
                    return v1.ToMd5().Substring(8, 16);
                }
                else
                {
                    return v1.ToMd5();
                }
            }
            catch
            {
                // The catch applies the same length rule to v1 as it stands, so callers always get
                // a hash of the expected length.
                if (bit == 16)
                {
                    return v1.ToMd5().Substring(8, 16);
                }
                else
                {
                    return v1.ToMd5();
                }
            }
        }

        /// <summary>
        /// 转换为MD5
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static string ToMd5(this string inputString)
        {
            // Hashes the UTF-8 bytes of the string and returns 32 uppercase hex characters. A null
            // input makes GetBytes throw.
            StringBuilder sb = new StringBuilder();

            var md5 = new MD5CryptoServiceProvider();
            byte[] hashedDataBytes;
            // For example, "ab" is hashed from its 2 UTF-8 bytes, and the resulting 16-byte digest
            // gives 32 hex characters.
            hashedDataBytes = md5.ComputeHash(Encoding.GetEncoding("UTF-8").GetBytes(inputString));
            for (int i = 0; i < hashedDataBytes.Length; i++)
            {
                sb.Append(hashedDataBytes[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// With firstFormat set, the input is trimmed and upper-cased (in the current culture)
        /// before hashing, so " abc " and "ABC" produce the same hash.
        /// </summary>
        public static string ToMd5(this string inputString, bool firstFormat)
        {
            if (firstFormat)
            {
                inputString = inputString.Trim().ToUpper();
            }
            return ToMd5(inputString);
        }

        /// <summary>
        /// 将十进制数据表示的RGB颜色值，转成16进制
        /// </summary>
        /// <param name="intRGB"></param>
        /// <returns></returns>
        public static string ToRGB(this int intRGB)
        {
            // Reads the lowest byte as the first pair, the middle byte as the second and the high
            // byte as the third. For example, 8453888 gives r = 0, g = 255, b = 128, which
            // produces "00FF80". HexToInt packs the same layout. Inputs from 0 to 16777215 give
            // exactly six hex digits.
            int r = intRGB % 256;
            int g = (intRGB / 256) % 256;
            int b = (intRGB / 256 / 256);
            return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }

        /// <summary>
        /// Returns the ProcessorId of the first Win32_Processor instance. Up to three attempts run
        /// back to back with no delay. Once they are used up, a fixed fallback string is returned,
        /// so every machine without a readable ID gets the same value.
        /// </summary>
        public static string GetCPUID()
        {
            var tri = 3;
            while (tri > 0)
            {
                try
                {
                    string cpuInfo = null;
                    using (ManagementClass mc = new ManagementClass("Win32_Processor"))
                    {
                        foreach (ManagementObject mo in mc.GetInstances())
                        {
                            // A null property value makes ToString throw, which the catch counts
                            // as one failed attempt.
                            cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                            if (cpuInfo != null)
                            {
                                return cpuInfo;
                            }
                        }

                        if (cpuInfo == null)
                        {
                            tri--;
                        }
                        else
                        {
                            return cpuInfo;
                        }
                    }
                }
                catch
                {
                    tri--;
                }
            }
            return "Sollatra";
        }

        /// <summary>
        /// Returns the Model of the first Win32_DiskDrive that WMI enumerates, with no filtering by
        /// interface and no sorting, so the result depends on enumeration order. It makes up to
        /// three attempts before returning a fixed fallback string.
        /// </summary>
        public static string GetHardDiskIDForCE2()
        {
            ManagementClass mc = null;
            ManagementObjectCollection moc = null;

            var tri = 3;
            while (tri > 0)
            {
                try
                {
                    var diskList = new List<string>();
                    string hardDiskID = null;
                    mc = new ManagementClass("Win32_DiskDrive");
                    moc = mc.GetInstances();
                    //分配物理介质IDE和SCSI，每个物理磁盘通过唯一键的设备标识符作为标签;
                    foreach (ManagementObject mo in moc)
                    {
                        // A null Model makes ToString throw, and the catch disposes the WMI
                        // objects and uses up one attempt.
                        hardDiskID = mo.Properties["Model"].Value.ToString();
                        if (hardDiskID != null)
                        {
                            return hardDiskID;
                        }
                    }

                    if (diskList.Count == 0)
                    {
                        tri--;
                    }
                    else
                    {
                        if (mc != null)
                        {
                            mc.Dispose();
                            mc = null;
                        }

                        if (moc != null)
                        {
                            moc.Dispose();
                            moc = null;
                        }

                        return hardDiskID;
                    }
                }
                catch (Exception ex)
                {
                    if (mc != null)
                    {
                        mc.Dispose();
                        mc = null;
                    }

                    if (moc != null)
                    {
                        moc.Dispose();
                        moc = null;
                    }

                    tri--;
                }
            }
            return "Sollatra";
        }

        /// <summary>
        /// 获取硬盘ID
        /// </summary>
        /// <returns></returns>
        public static string GetHardDiskID()
        {
            // Collects the Model of every drive whose InterfaceType is "IDE", ignoring case, and
            // returns the lowest after sorting, so the result does not depend on enumeration
            // order. If no IDE drive is found, the attempt counts as failed. After three attempts,
            // a fixed fallback string is returned.
            ManagementClass mc = null;
            ManagementObjectCollection moc = null;

            var tri = 3;
            while (tri > 0)
            {
                try
                {
                    var diskList = new List<string>();
                    string hardDiskID = null;
                    mc = new ManagementClass("Win32_DiskDrive");
                    moc = mc.GetInstances();
                    //分配物理介质IDE和SCSI，每个物理磁盘通过唯一键的设备标识符作为标签;
                    foreach (ManagementObject mo in moc)
                    {
                        hardDiskID = mo.Properties["Model"].Value.ToString();

                        // A drive with a null Model or InterfaceType throws here and fails the
                        // whole attempt, not just that drive.
                        if (mo.Properties["InterfaceType"].Value.ToString().ToUpper() == "IDE")
                        {
                            diskList.Add(hardDiskID);
                        }
                    }

                    if (diskList.Count == 0)
                    {
                        tri--;
                    }
                    else
                    {
                        // List.Sort uses the default string comparer, so ordering follows
                        // culture-sensitive comparison rather than ordinal comparison.
                        diskList.Sort();
                        hardDiskID = diskList[0];
                        if (mc != null)
                        {
                            mc.Dispose();
                            mc = null;
                        }

                        if (moc != null)
                        {
                            moc.Dispose();
                            moc = null;
                        }

                        return hardDiskID;
                    }
                }
                catch (Exception ex)
                {
                    if (mc != null)
                    {
                        mc.Dispose();
                        mc = null;
                    }

                    if (moc != null)
                    {
                        moc.Dispose();
                        moc = null;
                    }

                    tri--;
                }
            }
            return "Sollatra";
        }

        /// <summary>
        /// Returns the Product of the first Win32_BaseBoard instance. It uses the same
        /// three-attempt and fixed-fallback scheme as GetCPUID, and a null Product throws and
        /// counts as a failed attempt.
        /// </summary>
        public static string GetBaseBoardID()
        {
            var tri = 3;
            while (tri > 0)
            {
                try
                {
                    string baseBoard = null;
                    using (ManagementClass mc = new ManagementClass("Win32_BaseBoard"))
                    {
                        foreach (ManagementObject mo in mc.GetInstances())
                        {
                            baseBoard = (string)mo.Properties["Product"].Value.ToString();
                            if (baseBoard != null)
                            {
                                return baseBoard;
                            }
                        }

                        if (baseBoard == null)
                        {
                            tri--;
                        }
                        else
                        {
                            return baseBoard;
                        }
                    }
                }
                catch
                {
                    tri--;
                }
            }
            return "Sollatra";
        }

        /// <summary>
        /// 获取Mac Address
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            // Adapters are sorted into two groups by the PnpInstanceID registry value. Those
            // starting with "PCI" go to ethernets and those starting with "USB" go to nics. PCI
            // addresses are preferred, then USB, then a fixed fallback. PhysicalAddress.ToString
            // gives hex digits without separators, so sorting picks the lowest address
            // deterministically.
            var ethernets = new List<NetworkInterface>();
            var nics = new List<NetworkInterface>();

            var tri = 3;
            while (tri > 0)
            {
                try
                {
                    ethernets = new List<NetworkInterface>();
                    nics = new List<NetworkInterface>();

                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        // Each adapter's Id names a subkey under this fixed class key. The key is
                        // opened read-only, and adapters without a Connection subkey return null
                        // and are skipped.
                        var nicname = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" + adapter.Id + "\\Connection";
                        var reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(nicname, false);
                        //判断是否为null，有的网卡没有Name，就不会有下面的子键值，当是测试软件的时候会报错。
                        if (reg != null)
                        {
                            var devicePhysicalPath = reg.GetValue("PnpInstanceID", "").ToString();
                            // The Length > 3 guard keeps Substring(0, 3) from throwing on short or
                            // empty values.
                            if (devicePhysicalPath.Length > 3 && devicePhysicalPath.Substring(0, 3) == "PCI") //物理网卡必有 PCI
                            {
                                ethernets.Add(adapter);
                            }
                            else if (devicePhysicalPath.Length > 3 && devicePhysicalPath.Substring(0, 3) == "USB") //如果是【无线网卡】/【USB 无线】
                            {
                                nics.Add(adapter);
                            }
                        }
                    }

                    // Non-wireless PCI adapters win. The sorted list's first address is returned,
                    // so with several wired cards the numerically lowest hex string is chosen.
                    if (ethernets.Count > 0)
                    {
                        var mycards = ethernets.Where(p => p.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211).Select(p => p.GetPhysicalAddress().ToString()).ToList();
                        if (mycards.Count > 0)
                        {
                            mycards.Sort();
                            return mycards[0];
                        }
                        else
                        {
                            // Reached only when every PCI adapter is wireless, in which case the
                            // lowest wireless address is returned.
                            var mycrs = ethernets.Where(p => p.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211).Select(p => p.GetPhysicalAddress().ToString()).ToList();
                            mycrs.Sort();
                            return mycrs[0];
                        }
                    }
                    else
                    {
                        // No PCI adapters were found, so another enumeration is tried. Up to three
                        // passes run before the USB list is used.
                        tri--;
                        continue;
                    }
                }
                catch
                {
                    tri--;
                    continue;
                }
            }

            // The USB list from the last pass is the final resort. Any exception here also falls
            // through to the fixed fallback string.
            try
            {
                if (nics.Count > 0) //如果是【无线网卡】/【USB 无线】
                {
                    nics.Sort();
                    return nics[0].GetPhysicalAddress().ToString();
                }
            }
            catch
            {
            }

            return "Sollatra";
        }

        /// <summary>
        /// 比较两个model是否完全一致
        /// </summary>
        /// <param name="oldModel"></param>
        /// <param name="newModel"></param>
        /// <returns>是否一致</returns>
        public static bool CompareModel(object oldModel, object newModel)
        {
            // Reads every public property of oldModel's runtime type and compares it with the
            // same-named property on newModel using object.Equals. Properties that exist only on
            // newModel are not checked. Null models throw.
            Type oldType = oldModel.GetType();
            Type newType = newModel.GetType();
            foreach (var prop in oldType.GetProperties())
            {
                object oldObj = prop.GetValue(oldModel, null);
                // Throws when newModel lacks a property with this name, or when the property is
                // indexed.
                object newObj = newType.GetProperty(prop.Name).GetValue(newModel, null);
                // object.Equals compares boxed value types by value, and compares reference types
                // by their own Equals override. Without an override, nested objects and
                // collections match only when they are the same instance.
                if (!object.Equals(oldObj, newObj))
                    return false;
            }
            return true;
        }

        #region Triple DES.

        /// <summary>
        /// Eight bytes, which is the DES and Triple DES block size. Every DES and Triple DES method
        /// here uses it as the IV, so each decryptor can only invert output from its matching
        /// encryptor.
        /// </summary>
        private static byte[] Keyss = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        /// <summary>
        /// DES encryption.
        /// </summary>
        public static string Encrypt(string encryptString, string encryptKey)
        {
            // The output is the Base64 of the ciphertext, made with the provider's default mode
            // and padding. Any failure returns the input string unchanged, so a caller cannot tell
            // from the return value alone whether encryption happened. An empty or null input is
            // returned as is.
            try
            {
                if (string.IsNullOrEmpty(encryptString)) return encryptString;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                var DES = new DESCryptoServiceProvider();
                // Only the first 8 characters of the key are used. A shorter key throws on
                // Substring, and non-ASCII characters produce more than 8 UTF-8 bytes, which the
                // Key setter rejects. Either way the catch returns the input.
                DES.Key = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                DES.IV = Keyss;
                ICryptoTransform desencrypt = DES.CreateEncryptor();
                return Convert.ToBase64String(desencrypt.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length));
            }
            catch
            {
                return encryptString;
            }
        }

        /// <summary>
        /// DES decryption.
        /// </summary>
        public static string Decrypt(string decryptString, string decryptKey)
        {
            // Input must be Base64 produced by Encrypt with a key whose first 8 characters match.
            // Bad Base64, a wrong key or bad padding return the input unchanged.
            try
            {
                if (string.IsNullOrEmpty(decryptString)) return decryptString;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                var DES = new DESCryptoServiceProvider();
                DES.Key = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
                DES.IV = Keyss;
                ICryptoTransform desencrypt = DES.CreateDecryptor();
                string result = Encoding.UTF8.GetString(desencrypt.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length));

                return result;
            }
            catch (Exception ex)
            {
                return decryptString;
            }
        }

        /// <summary>
        /// DES decryption, errors are not caught.
        /// </summary>
        /// <param name="decryptString"></param>
        /// <param name="decryptKey"></param>
        /// <returns></returns>
        public static string TryDecrypt(string decryptString, string decryptKey)
        {
            // Same steps as Decrypt, but exceptions reach the caller, so a failure is visible.
            // Examples are FormatException for bad Base64 and CryptographicException for bad
            // padding.
            if (string.IsNullOrEmpty(decryptString)) return decryptString;
            byte[] inputByteArray = Convert.FromBase64String(decryptString);
            var DES = new DESCryptoServiceProvider();
            DES.Key = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
            DES.IV = Keyss;
            ICryptoTransform desencrypt = DES.CreateDecryptor();
            string result = Encoding.UTF8.GetString(desencrypt.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length));

            return result;
        }

        /// <summary>
        /// Triple DES encryption.
        /// </summary>
        public static string Encrypt3Des(string encryptString, string encryptKey)
        {
            // Works like Encrypt, but with Triple DES and PKCS7 padding set explicitly. Failures
            // return the input unchanged.
            try
            {
                if (string.IsNullOrEmpty(encryptString)) return encryptString;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                var des = new TripleDESCryptoServiceProvider();
                des.Padding = PaddingMode.PKCS7;
                // The key is the first 24 characters of the key string's uppercase MD5 hex. That
                // is always 24 ASCII bytes, so any key string, including an empty one, gives a
                // valid 192-bit key. A null key throws inside ToMd5 and is caught.
                des.Key = Encoding.UTF8.GetBytes(encryptKey.ToMd5().Substring(0, 24));
                des.IV = Keyss;
                ICryptoTransform desencrypt = des.CreateEncryptor();
                return Convert.ToBase64String(desencrypt.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length));
            }
            catch
            {
                return encryptString;
            }
        }

        /// <summary>
        /// Triple DES decryption.
        /// </summary>
        public static string Decrypt3Des(string decryptString, string decryptKey)
        {
            // Mirrors Encrypt3Des with the same MD5-derived key and fixed IV. Bad Base64, a wrong
            // key or bad padding return the input unchanged.
            try
            {
                if (string.IsNullOrEmpty(decryptString)) return decryptString;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                var des = new TripleDESCryptoServiceProvider();
                des.Padding = PaddingMode.PKCS7;
                des.Key = Encoding.UTF8.GetBytes(decryptKey.ToMd5().Substring(0, 24));
                des.IV = Keyss;
                ICryptoTransform desencrypt = des.CreateDecryptor();
                string result = Encoding.UTF8.GetString(desencrypt.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length));
                return result;
            }
            catch
            {
                return decryptString;
            }
        }
        #endregion

        /// <summary>
        /// 获取对比色
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static System.Windows.Media.Color ToContrastColor(System.Windows.Media.Color color)
        {
            // Each channel is flipped to its extreme: below 128 becomes 255, otherwise 0. For
            // example, (200, 50, 128) becomes (0, 255, 0). FromRgb sets alpha to 255, so the
            // result is always one of eight opaque colours.
            System.Windows.Media.Color retcolor;
            byte tr = color.R;
            int tg = color.G;
            int tb = color.B;

            tr = tr < 128 ? (byte)255 : (byte)0;
            tg = tg < 128 ? 255 : 0;
            tb = tb < 128 ? 255 : 0;

            retcolor = System.Windows.Media.Color.FromRgb(Convert.ToByte(tr), Convert.ToByte(tg), Convert.ToByte(tb));

            return retcolor;
        }

        /// <summary>
        /// Without "#", the text must be six hex digits and "FF" is prefixed as alpha, so "FF0000"
        /// becomes opaque red. With "#", every "#" is removed and the rest is parsed as is.
        /// "#80FF0000" gives A = 0x80, while "#FF0000" leaves the top byte as 0, which gives A = 0.
        /// </summary>
        public static System.Windows.Media.Color HexToColor(string colorName)
        {
            if (colorName.StartsWith("#"))
                colorName = colorName.Replace("#", string.Empty);
            else
                colorName = "FF" + colorName;
            // Eight hex digits with the high bit set parse to a negative int. Masking each shifted
            // byte with 255 still recovers the right channel values.
            int v = int.Parse(colorName, System.Globalization.NumberStyles.HexNumber);
            return new System.Windows.Media.Color()
            {
                A = Convert.ToByte((v >> 24) & 255),
                R = Convert.ToByte((v >> 16) & 255),
                G = Convert.ToByte((v >> 8) & 255),
                B = Convert.ToByte((v >> 0) & 255)
            };
        }

        /// <summary>
        /// Gives "RRGGBB" in uppercase and drops alpha. HexToColor reads this back as opaque
        /// because the text has no "#".
        /// </summary>
        public static string ColorToHex(System.Windows.Media.Color rgb)
        {
            byte _r = rgb.R;
            string r = _r.ToString("X2");
            _r = rgb.G;
            string g = _r.ToString("X2");
            _r = rgb.B;
            string b = _r.ToString("X2");
            return r + g + b;
        }

        /// <summary>
        /// Packs red into the low byte, green into the middle and blue into the high byte, the
        /// layout ToRGB reads. For example, "00FF80" gives 0 + 255 × 256 + 128 × 65536 = 8453888.
        /// </summary>
        public static int HexToInt(string hex)
        {
            System.Windows.Media.Color rgb = HexToColor(hex);
            byte _r = rgb.R;
            int r = int.Parse(_r.ToString());
            _r = rgb.G;
            int g = int.Parse(_r.ToString());
            _r = rgb.B;
            int b = int.Parse(_r.ToString());
            return (r + (g * 256) + (b * 256 * 256));
        }

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="encrypt"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static byte[] EncryptAToBytes(string encrypt, string key, string iv)
        {
            // Uses AES in CBC mode with PKCS7 padding. There is no try/catch, so invalid keys or
            // input throw to the caller.
            var csp = new AesCryptoServiceProvider();
            // The key is left-padded with '0' to 32 characters, giving AES-256; "abc" becomes 29
            // zeros followed by "abc". PadLeft never truncates, so a key longer than 32
            // characters, or one with non-ASCII characters that expand in UTF-8, is rejected by
            // the Key setter. The IV follows the same rule at 16 characters.
            csp.Key = Encoding.UTF8.GetBytes(key.PadLeft(32, '0'));
            csp.IV = Encoding.UTF8.GetBytes(iv.PadLeft(16, '0'));
            csp.Mode = CipherMode.CBC;
            csp.Padding = PaddingMode.PKCS7;

            var inputByteArray = Encoding.UTF8.GetBytes(encrypt);

            var decryptor = csp.CreateEncryptor();
            var result = decryptor.TransformFinalBlock(inputByteArray, 0, inputByteArray.Length);

            return result;
        }


        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="decryptBytes"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static byte[] DecryptAToBytes(byte[] decryptBytes, string key, string iv)
        {
            // Uses the same key and IV derivation as EncryptAToBytes. Decryption exceptions are
            // not caught.
            var csp = new AesCryptoServiceProvider();
            csp.Key = Encoding.UTF8.GetBytes(key.PadLeft(32, '0'));
            csp.IV = Encoding.UTF8.GetBytes(iv.PadLeft(16, '0'));
            csp.Mode = CipherMode.CBC;
            csp.Padding = PaddingMode.PKCS7;

            var decryptor = csp.CreateDecryptor();
            var len = decryptBytes.Length;
            // Input that is already a whole number of 16-byte blocks is decrypted directly.
            if (len % 16 == 0)
            {
                var dResult = decryptor.TransformFinalBlock(decryptBytes, 0, decryptBytes.Length);
                return dResult;
            }

            // Other lengths are right-aligned into a buffer rounded up to the next block, with
            // zero bytes in front. For example, 20 bytes become 32, with the data at indices 12 to
            // 31.
            var fillingsize = len / 16 + 1;
            fillingsize = fillingsize * 16;
            var dataBytes = new byte[fillingsize];
            for (int i = 0; i < decryptBytes.Length; i++)
            {
                dataBytes[i + (fillingsize - len)] = (byte)decryptBytes[i];
            }

            var result = decryptor.TransformFinalBlock(dataBytes, 0, dataBytes.Length);
            return result;
        }

        /// <summary>
        /// Uses the same AES settings and key padding as EncryptAToBytes, but returns the
        /// ciphertext as uppercase hex, two characters per byte. For example, a 5-byte input fills
        /// one 16-byte block and gives 32 hex characters.
        /// </summary>
        public static string EncryptA(string encrypt, string key, string iv)
        {
            StringBuilder sb = new StringBuilder();
            var csp = new AesCryptoServiceProvider();
            csp.Key = Encoding.UTF8.GetBytes(key.PadLeft(32, '0'));
            csp.IV = Encoding.UTF8.GetBytes(iv.PadLeft(16, '0'));
            csp.Mode = CipherMode.CBC;

            csp.Padding = PaddingMode.PKCS7;

            var inputByteArray = Encoding.UTF8.GetBytes(encrypt);

            using (var mStream = new MemoryStream())
            {
                using (var cStream = new CryptoStream(mStream, csp.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    // FlushFinalBlock writes the padded last block to mStream. Without it, ToArray
                    // would miss the final block.
                    cStream.FlushFinalBlock();

                    var tmpResult = mStream.ToArray();

                    foreach (var var in tmpResult)
                    {
                        sb.AppendFormat("{0:X2}", var);
                    }

                    return sb.ToString();
                }
            }
        }

        /// <summary>
        /// Exact inverse of EncryptA. Hex pairs are parsed back to bytes, an odd trailing character
        /// is ignored, and non-hex text throws.
        /// </summary>
        public static string DecryptA(string decrypt, string key, string iv)
        {
            // Integer division sizes the buffer. For example, 32 hex characters give 16 bytes.
            byte[] decryptBytes = new byte[decrypt.Length / 2];
            for (int x = 0; x < decrypt.Length / 2; x++)
            {
                int i = (Convert.ToInt32(decrypt.Substring(x * 2, 2), 16));
                decryptBytes[x] = (byte)i;
            }

            var csp = new AesCryptoServiceProvider();
            csp.Key = Encoding.UTF8.GetBytes(key.PadLeft(32, '0'));
            csp.IV = Encoding.UTF8.GetBytes(iv.PadLeft(16, '0'));
            csp.Mode = CipherMode.CBC;
            csp.Padding = PaddingMode.PKCS7;

            using (var mStream = new MemoryStream())
            {
                using (var cStream = new CryptoStream(mStream, csp.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cStream.Write(decryptBytes, 0, decryptBytes.Length);
                    cStream.FlushFinalBlock();

                    var fResult = Encoding.UTF8.GetString(mStream.ToArray());

                    return fResult;
                }
            }
        }


        /// <summary>
        /// OR加密
        /// </summary>
        /// <param name="encrypt"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string EncryptOR(string encrypt, int key)
        {
            // XORs each UTF-16 character with key, so applying it twice with the same key restores
            // the text. For example, 'A' (65) with key 1 becomes '@' (64). Bits of key above 16
            // are lost in the char cast.
            var cData = encrypt.ToCharArray();
            int[] iData = new int[cData.Length];

            var stTemp = new StringBuilder();

            for (int i = 0; i < cData.Length; i++)
            {
                iData[i] = cData[i];
                stTemp.Append((char)(iData[i] ^ key));
            }

            return stTemp.ToString();
        }

        #region 注册表
        /// <summary>
        /// key must be a full path that starts with a root name such as HKEY_LOCAL_MACHINE. A
        /// missing key makes GetValue return null, and the resulting ToString failure is caught, so
        /// defaultvalue comes back.
        /// </summary>
        public static string GetRegisterValue(string key, string value, string defaultvalue)
        {
            try
            {
                return Microsoft.Win32.Registry.GetValue(key, value, defaultvalue).ToString();
            }
            catch
            {
                return defaultvalue;
            }
        }

        /// <summary>
        /// Registry.SetValue creates the key if it is missing and stores a string value. Permission
        /// or path errors return false instead of throwing.
        /// </summary>
        public static bool SetRegisterValue(string key, string valueName, string value)
        {
            try
            {
                Microsoft.Win32.Registry.SetValue(key, valueName, value); return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same as the overload above, but the caller chooses the registry value kind. A value that
        /// does not fit that kind fails and returns false.
        /// </summary>
        public static bool SetRegisterValue(string key, string valueName, object value, Microsoft.Win32.RegistryValueKind kind)
        {
            try
            {
                Microsoft.Win32.Registry.SetValue(key, valueName, value, kind); return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 字符串转DateTime类型
        /// </summary>
        /// <param name="sDate">类型为yyyyMMdd字符串</param>
        /// <returns></returns>
        public static DateTime ParseDate(string sDate)
        {
            // Requires exactly eight digits in year, month, day order. Using a fixed en-US culture
            // keeps parsing on the Gregorian calendar whatever the OS culture is. Any other text
            // throws FormatException.
            return DateTime.ParseExact(sDate, "yyyyMMdd", new System.Globalization.CultureInfo("en-US"));
        }

        /// <summary>
        /// 日期变成字符型
        /// </summary>
        /// <param name="dDate">日期</param>
        /// <returns>类型为yyyyMMdd字符串</returns>
        public static string DateToStr(DateTime dDate)
        {
            // Inverse of ParseDate, using the same fixed culture. The time of day is dropped.
            return dDate.ToString("yyyyMMdd", new System.Globalization.CultureInfo("en-US"));
        }

        /// <summary>
        /// Accepts any form the Guid constructor takes, with or without hyphens or braces, and
        /// returns the 36-character hyphenated form in uppercase. Invalid text throws.
        /// </summary>
        public static string FormatToGuid(string str)
        {
            Guid guid = new Guid(str);

            return guid.ToString().ToUpper();
        }

        public static int VersionToInt(this Version version)
        {
            return int.Parse(version.Major.ToString("D2") + version.Minor.ToString("D2") + version.Build.ToString("D2") + version.Revision.ToString("D2"));
        }

        /// <summary>
        /// 从配方批次换算配方版本用于对比
        /// </summary>
        /// <param name="batch">原始配方批次</param>
        /// <param name="version">配方版本</param>
        /// <returns>返回配方号</returns>
        public static int FormulaBatchToVersion(string batch, out Version version)
        {
            Version defaultVer = new Version("1.0.0.1");
            try
            {
                var number = int.Parse(batch.Substring(batch.Length - 2, 2));
                var verString = "";
                // The version string is built from the right: ".04", then ".03.04", then
                // ".02.03.04", and finally the leading part is prepended.
                verString = "." + batch.Substring(batch.Length - 4, 2) + verString;
                verString = "." + batch.Substring(batch.Length - 6, 2) + verString;
                verString = "." + batch.Substring(batch.Length - 8, 2) + verString;
                verString = batch.Substring(0, batch.Length - 8) + verString;
                version = new Version(verString);
                return number;
            }
            catch
            {
                version = defaultVer;
                return 1;
            }

        }

        /// <summary>
        /// 获取配方号
        /// </summary>
        /// <param name="batch">原始配方批次</param>
        /// <returns>返回配方号</returns>
        public static int GetFormulaBatch(string batch)
        {
            // Returns the last two characters as an int. For example, "AB12" gives 12. Empty, null
            // or non-numeric input gives 0.
            int batchint = 0;
            try
            {
                // A one-character batch is parsed here. The Substring below then throws, and the
                // catch keeps this parsed value, so "7" gives 7.
                if (batch.Length <= 2)
                {
                    batchint = int.Parse(batch);
                }
                batchint = int.Parse(batch.Substring(batch.Length - 2, 2));
            }
            catch { }
            return batchint;
        }
        /// <summary>
        /// 计算字符串BKDRHash后的HashCode
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static ulong ToUniqueCode(this string inputString)
        {
            // BKDR-style string hash with multiplier 131. Multiplications wrap modulo 2^64 in the
            // default unchecked context, so equal strings always give equal codes, but different
            // strings can share one.
            ulong seed = 131; // 31 131 1313 13131 131313 etc..
            ulong hash = 0;
            var listString = inputString; //拆开字符串
            for (int i = 0; i < listString.Length; i++)
            {
                var c = listString[i];
                // For example, "ab": hash = 0 × 131 + 97 = 97, then 97 × 131 + 98 = 12805.
                hash = (hash * seed) + c;
            }
            return hash;
        }

        /// <summary>
        /// 获取操作系统的版本信息、类型信息。
        /// </summary>
        /// <returns>操作系统的版本编号及操作系统类型信息。</returns>
        public static string GetSystemVerison()
        {
            // Returns the Caption of the first Win32_OperatingSystem instance. Any WMI failure, or
            // an empty result that makes ToString throw on null, returns the empty string.
            try
            {
                var os = (from x in new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem").Get().Cast<ManagementObject>()
                          select x.GetPropertyValue("Caption")).FirstOrDefault();
                return os.ToString();
            }
            catch (Exception ex)
            {
                return "";
            }


        }
    }
}
