/*
 * Converts numbers and dates to and from text under three conventions, and also looks up font and
 * language names and switches the WinForms input language. The "WithEn" methods use the shared
 * EnCultureInfo, which has fixed English separators, month-first dates and 24-hour time. The
 * "WithSystem" methods use the thread culture at call time. The "WithCurent" methods use a fresh
 * en-US culture whose decimal separator is replaced by currentDot. Most methods come in
 * format/parse pairs that share an optional bit argument: negative means no rounding, while zero
 * or more rounds with Math.Round or limits fraction digits through GetBits. The culture values are
 * read once when the type initializes, and SetCurrentDot is the one way to change the separator
 * that every "Curent" method reads.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;

namespace SollaTra.Common.Utility {
    /// <summary>
    /// Every field is read once when the type is first used. A culture or input-language change
    /// after that is not seen by CurrentCultureInfo, CurrencyDot, CurrencySymbol, CurrentArea,
    /// CurrentIME or DefaultIME.
    /// </summary>
    internal static class LanguageLocal {
        /// <summary>
        /// This is a writable en-US instance, so the static constructor can change its formats. It
        /// is shared by every "WithEn" method and the English font lookup, and because the field is
        /// public, any change to it affects all of them.
        /// </summary>
        public static CultureInfo EnCultureInfo = new CultureInfo("en-US");
        /// <summary>
        /// This snapshot supplies the default currency precision and the group separator for the
        /// "N" formatters. The "WithSystem" methods read the thread culture at call time instead,
        /// so the two can differ if the culture changes later.
        /// </summary>
        public static CultureInfo CurrentCultureInfo = CultureInfo.CurrentCulture;
        public static string CurrencyDot = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
        public static string CurrencySymbol = CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        public static string CurrentArea = CultureInfo.CurrentCulture.Name; 
        
        /// <summary>
        /// SetCurrentIME and the other IME setters change the active input language but never
        /// refresh this field.
        /// </summary>
        public static InputLanguage CurrentIME = InputLanguage.CurrentInputLanguage;
        public static InputLanguage DefaultIME = InputLanguage.DefaultInputLanguage;

        /// <summary>
        /// This starts as the culture's number separator, not its currency separator; under de-DE
        /// it is ",". Each "Curent" method copies it into a new en-US culture, so a change here
        /// affects every later parse and format.
        /// </summary>
        private static string currentDot = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        /// <summary>
        /// Outside code can only read this property; the value changes only through SetCurrentDot,
        /// which writes the backing field directly.
        /// </summary>
        public static string CurrentDot {
            get { return currentDot; }
            private set { currentDot = value; }
        }

        //设置默认值
        static LanguageLocal() {
            // Field initializers run before this body, so EnCultureInfo already exists here. After
            // these settings, "d" and "D" both give MM/dd/yyyy, and "t" and "T" both give 24-hour
            // HH:mm:ss, so 3:05 pm prints as 15:05:00.
            EnCultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            EnCultureInfo.NumberFormat.NumberGroupSeparator = ",";
            EnCultureInfo.DateTimeFormat.ShortDatePattern = "MM/dd/yyyy";
            EnCultureInfo.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
            EnCultureInfo.DateTimeFormat.LongDatePattern = "MM/dd/yyyy";
            EnCultureInfo.DateTimeFormat.LongTimePattern = "HH:mm:ss";
        }


        #region 字体相关常用方法 2011-2-2

        //该功能不支持WinForm，这是一个WPF的对象。
         public static string GetEnCultureFontName(FontFamily font) {
            // FamilyNames is keyed by XmlLanguage. TryGetValue leaves familyName null when the
            // font has no entry for the en-US tag, and the code then falls back to the font's
            // ToString text.
            string familyName = null;
            font.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage(EnCultureInfo.Name), out familyName);
            if (familyName == null) {
                familyName = font.ToString();
            }
            return familyName;
        }
        //该功能不支持WinForm，这是一个WPF的对象。
        public static string GetCultureFontName(FontFamily font) {
            // This uses the same lookup with the tag of the culture captured at type
            // initialization, and falls back the same way when the font has no name under that
            // tag.
            string familyName = null;
            font.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage(CurrentCultureInfo.Name), out familyName);
            if (familyName == null) {
                familyName = font.ToString();
            }
            return familyName;
        }
        #endregion

        #region 语言相关常用方法 2011-2-2
        //获取地区名
        //langname: zh-CN, zh-HK, en-US, de-DE
        //CurrentArea 提供current的取名
        public static string GetLanguageDisplayName(string langname) {
            CultureInfo ci;
            string lang;
            // Building the CultureInfo checks the name first. An unknown tag, or a null one,
            // throws, and the outer catch returns langname unchanged.
            try {
                ci = new CultureInfo(langname);
                // Upper-casing makes the match case-insensitive, so "zh-cn" hits the first case;
                // these four tags get fixed names instead of the framework's.
                switch (langname.ToUpper()) {
                    case "ZH-CN":
                        lang = "中文(简体,中国)";
                        break;
                    case "ZH-TW":
                        lang = "中文(繁體,中國台灣)";
                        break;
                    case "ZH-HK":
                        lang = "中文(繁體,中國香港)";
                        break;
                    case "ZH-MO":
                        lang = "中文(繁體,中國澳門)";
                        break;
                    default:
                        if (ci.NativeName != null) {
                            try {
                                // The tag is split on '-'. When the language and region codes
                                // match, as in "de-DE" giving "DE" and "DE", the parent (neutral)
                                // culture's native name is used so the region is not repeated. A
                                // tag without '-', such as "fr", has no a[1]; the index exception
                                // is caught and the code falls through to ci.NativeName.
                                string[] a = langname.ToUpper().Split("-".ToArray());
                                if (a[0] == a[1]) {
                                    lang = ci.Parent.NativeName;
                                    break;
                                } 
                            } catch { }
                            // Tags whose codes differ, such as "en-US", keep the full native name
                            // including the region.
                            lang = ci.NativeName;
                            break;
                        }
                        // DisplayName is reached only when NativeName is null.
                        lang = ci.DisplayName;
                        break;
                }
            } catch {
                lang = langname;
            }
            return lang;
        }
        //设置为当前用户输入法
        public static void SetCurrentIME(InputLanguage ime) {
            InputLanguage.CurrentInputLanguage = ime;
        }

        /// <summary>
        /// Set the decimal separator.
        /// </summary>
        /// <param name="dot"></param>
        public static void SetCurrentDot(string dot) {
            // Only "." or "," is kept. Any other value, including null or "", resets the separator
            // to that of CultureInfo.CurrentCulture as it is now, not the snapshot. For example,
            // ";" under fr-FR gives ",".
            if (dot == "." || dot == ",") {
                currentDot = dot;
            } else {
                currentDot = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            }
        }
        //设置为系统默认输入法
        public static void SetCurrentIMEwithDefault() {
            // This switches back to the system default input language captured by Windows, not to
            // the DefaultIME field.
            InputLanguage.CurrentInputLanguage = InputLanguage.DefaultInputLanguage;
        }
        //设置为英文输入
        public static void SetCurrentIMEwithEn() {
            // FromCulture looks for an installed input language that matches en-US.
            InputLanguage.CurrentInputLanguage = InputLanguage.FromCulture(new CultureInfo("en-US"));
        }
                
        #endregion
        #region 数字常用方法2011-6-9 升级2012-12-20
        //decimal string
        /// <summary>
        ///This functions are used to convert the actual data type. So as not to be able to get the right result because of the format. 
        ///This part of the code only applies to decimal types and strings. Because this type format is more complex and often errors。
        ///This section uses the current decimal separator.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal ConvertStringToDecimalWithCurent(string value) {
            // A fresh culture is built on every call so the shared EnCultureInfo is never changed.
            // The group separator stays en-US ",", and Decimal.Parse's default Number style
            // accepts it, so with currentDot "." the text "1,234.5" gives 1234.5. A call with one
            // argument binds here rather than to the overload with bit, because C# prefers the
            // candidate that has no omitted optional parameters.
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            return Decimal.Parse(value, cult);
        }
        //与ConvertStringToDecimalWithCurent配对使用
        public static string ConvertDecimalToStringWithCurent(decimal value, int bit = -1) {
            // A bit of 0 or more builds the format "0." followed by that many '#' characters. This
            // caps the fraction digits and drops trailing zeros, so with bit 2 and currentDot ".",
            // 3.456m gives "3.46" and 3.5m gives "3.5".
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            return bit < 0 ? value.ToString(cult) : value.ToString("0." + GetBits(bit), cult);
        }

        /// <summary>
        /// 由小数点决定字符串转换高精度，en为小数点，参数传入则代表保留位数。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static string ConvertDecimalToStringWithEn(decimal value, int bit = -1) {
            // The output always uses "." as the decimal separator. The "0.##" form adds no group
            // separators, so 1234.5m gives "1234.5".
            return bit < 0 ? value.ToString(EnCultureInfo) : value.ToString("0." + GetBits(bit), EnCultureInfo);
        }

        //与ConvertStringToDecimalWithSystem对使用
        public static string ConvertDecimalToStringWithSystem(decimal value, int bit = -1) {
            // This uses the thread culture at call time, so its output matches
            // ConvertStringToDecimalWithSystem only while that culture stays the same.
            return bit < 0 ? value.ToString() : value.ToString("0." + GetBits(bit));
        }
        /// <summary>
        /// 小数点为en形态时的转换，string转换为高精度
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit">小数点保留位数</param>
        /// <returns></returns>
        public static decimal ConvertStringToDecimalWithEn(string value, int bit = -1) {
            decimal d = new decimal();
            // Math.Round on a decimal rounds half to even, so with bit 2, "2.345" gives 2.34 and
            // "2.355" gives 2.36.
            d = Decimal.Parse(value, EnCultureInfo); //应该提供不带千分位和']'号的字符串
            if (bit >= 0)
                d = Math.Round(d, bit);
            return d;
        }
        //与ConvertDecimalToStringWithSystem对使用
        public static decimal ConvertStringToDecimalWithSystem(string value, int bit = -1) {
            decimal d = new decimal();
            // Parsing uses the thread culture, where "." can be the group separator. Under de-DE,
            // "1.5" reads as 15, not 1.5.
            d = Decimal.Parse(value); //应该提供不带千分位和']'号的字符串
            if (bit >= 0)
                d = Math.Round(d, bit);
            return d;
        }
        //与货币相关的转换范例
        public static decimal ConvertDecimalToDecimalWithCurrency(decimal value) {         
            // Calls with one argument bind to this overload. Under a culture with 2 currency
            // digits, half-to-even rounding turns 1.005m into 1.00 and 1.015m into 1.02.
            int bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;  
            return Math.Round(value, bit);
        }

        /// <summary>
        /// 与货币相关的转换范例，后面参数表示自定义精度
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static decimal ConvertDecimalToDecimalWithCurrency(decimal value, int bit = -1) {
            int bit1 = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            // Only exactly -1 selects the currency default. Other negative values reach
            // Math.Round, which throws ArgumentOutOfRangeException for digit counts outside 0 to
            // 28.
            if (bit == -1) bit = bit1;
            return Math.Round(value, bit);
        }
        //自动切换类型的方法
        public static decimal ConvertStringToDecimalWithSelf(string value) {
            // A comma with no dot is the decimal point, so "1,234" parses as 1.234, not 1234.
            // Other text is read the English way, where "1,234.5" is 1234.5.
            if (value.Contains(",") && !value.Contains("."))
                return ConvertStringToDecimalWithCurentDot(value, ",");
            else
                return ConvertStringToDecimalWithEn(value);
        }

        /// <summary>
        /// 以指定小数点转换, 其它非.分别以,与字符传输入
        /// 相当一个半自动的转换方式，只处理','或'.'类型。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dot"></param>
        /// <returns></returns>
        public static decimal ConvertStringToDecimalWithCurentDot(string value, string dot) {
            // Any other dot, including null, is ignored, and the text is parsed with the thread
            // culture through ConvertStringToDecimalWithSystem.
            if (dot == "." || dot == ",") {
                var cult = new CultureInfo("en-US");
                cult.NumberFormat.NumberDecimalSeparator = dot;
                return Decimal.Parse(value, cult);
            } else {
                return ConvertStringToDecimalWithSystem(value);
            }
        }
        //与dot for currentdot 配对
        public static string ConvertDecimalToStringWithCurrentDot(decimal value, string dot) {
            // This mirrors ConvertStringToDecimalWithCurentDot, with the same fallback to the
            // thread culture for any other dot; it takes no precision argument.
            if (dot == "." || dot == ",") {
                var cult = new CultureInfo("en-US");
                cult.NumberFormat.NumberDecimalSeparator = dot;
                return value.ToString(cult);
            } else {
                return ConvertDecimalToStringWithSystem(value);
            }

        }
        /// <summary>
        /// 与ConvertStringToDecimalWithCurent匹配使用。包装器，避免筛选具体语言中不能被解析的内容.是
        /// 出现解析问题才会返回false
        /// </summary>
        /// <param name="value"></param>
        /// <param name="d">返回Decimal</param>
        /// <returns></returns>
        public static bool TryConvertStringToDecimalWithCurent(string value, out decimal d) {
            d = new decimal();
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            // NumberStyles.Float, unlike Parse's default Number style, allows an exponent but
            // rejects group separators. With currentDot ".", "1e3" returns true with 1000, while
            // "1,234.5" returns false and d is 0.
            if (Decimal.TryParse(value, NumberStyles.Float, cult, out d))
                return true;
            else
                return false;
        }
        //最普通的转换一类  
        public static decimal ConvertStringToDecimalWithCurent(string value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            // With bit 2, "2.675" is a midpoint and rounds half to even, giving 2.68.
            decimal d = Decimal.Parse(value, cult); 
            if (bit >= 0)
                d = Math.Round(d, bit);
            return d;
        }
        //转换精度
        public static decimal ConvertDecimalToDecimalWithBit(decimal value, int bit) {
            if (bit >= 0)
                return Decimal.Parse(value.ToString("0." + GetBits(bit)));
            return value;
        }
        //匹配备用
        public static string ConvertDecimalToStringWithCurent(decimal value) {
            // Calls with one argument bind to this overload; it gives the same text as the bit
            // overload with a negative bit.
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            return value.ToString(cult);
        }       
        //写金额专用
        public static string ConvertDecimalToCurrencyStringWithCurent(decimal value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            if (bit < 0) bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            // The "f" fixed-point format keeps trailing zeros and adds no group separators. With 2
            // currency digits, 1234.5m gives "1234.50".
            return value.ToString("f" + bit, cult);
        }

        // decimal转换成千分位数 123,456
	    // 自写方法，bug改进20131113
        public static string ConvertDecimalToNCurrencyStringWithCurent(decimal value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            // Grouping uses the snapshot culture's separator, with en-US's groups of three.
            cult.NumberFormat.NumberGroupSeparator = CurrentCultureInfo.NumberFormat.NumberGroupSeparator;
            if (bit < 0) bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            // If the group separator differs from currentDot, "N" groups the digits; under zh-CN
            // with currentDot ".", 1234567.891m and bit 2 give "1,234,567.89". When the two
            // separators are the same, grouping would be indistinguishable from the decimal point,
            // so ungrouped "f" output is returned instead.
            if (CurrentCultureInfo.NumberFormat.NumberGroupSeparator != currentDot)
                return string.Format(cult, "{0:N" + bit + "}", value);
            return value.ToString("f" + bit, cult);
        }

        //写金额专用
        public static string ConvertDecimalToCurrencyStringWithEn(decimal value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            // The decimal point is always ".", whatever currentDot is, while the digit count still
            // defaults from the snapshot culture.
            cult.NumberFormat.NumberDecimalSeparator = ".";
            if (bit < 0) bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            return value.ToString("f" + bit, cult);
        }

        //写金额专用
        public static string ConvertDecimalToCurrencyStringWithSystem(decimal value, int bit = -1) {
            if (bit < 0) bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            // This uses the thread culture's "N" format, so the output includes that culture's
            // group separators, while the default digit count comes from the snapshot.
            return string.Format("{0:N" + bit + "}", value);
        }

        //按指定精度转换
        public static string ConvertDecimalToStringWithCurentBit(decimal value, int bit) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            // This is the same as ConvertDecimalToStringWithCurent with bit, but the bit argument
            // is required.
            return bit < 0 ? value.ToString(cult) : value.ToString("0." + GetBits(bit), cult);
        }
        #endregion
        #region double string
        /// <summary>
        /// 自动判断去勾
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ConvertStringToDoubleWithSelf(string value) {
            // When both marks appear, the one that comes first is treated as the group separator.
            // In "1.234,5" the comma (index 5) follows the dot (index 1), so "," is the decimal
            // point and the result is 1234.5; "1,234.5" also gives 1234.5. IndexOf finds only the
            // first occurrence of each mark.
            if (value.Contains(",") && value.Contains(".")) {
                int i1 = value.IndexOf(',');
                int i2 = value.IndexOf('.');
                return i1 > i2 ? ConvertStringToDoubleWithCurentDotAndT(value, ",", ".") : ConvertStringToDoubleWithCurentDotAndT(value, ".", ",");
            }
            // A comma alone is the decimal point, so "3,5" gives 3.5.
            if (value.Contains(","))
                return ConvertStringToDoubleWithCurentDot(value, ",");
            if (value.Contains("."))
                return ConvertStringToDoubleWithEn(value);
            // Text with neither mark, such as "42", is parsed with the thread culture.
            return ConvertStringToDoubleWithSystem(value);
        }

        /// <summary>
        /// 自动判断去勾，比较小数位
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit">保留小数位数</param>
        /// <returns></returns>
        public static double ConvertStringToDoubleWithSelf(string value, int bit) {
            // The bit argument is applied on every branch when it is zero or more.
            if (value.Contains(",") && value.Contains(".")) {
                int i1 = value.IndexOf(',');
                int i2 = value.IndexOf('.');
                double d = i1 > i2 ? ConvertStringToDoubleWithCurentDotAndT(value, ",", ".") : ConvertStringToDoubleWithCurentDotAndT(value, ".", ",");
                // Math.Round on a double rounds half to even, but a binary double often holds a
                // value just above or below the written midpoint, so the result follows the stored
                // value.
                return bit >= 0 ? Math.Round(d, bit) : d;
            }
            if (value.Contains(",")) {
                double c = ConvertStringToDoubleWithCurentDot(value, ",");
                return bit >= 0 ? Math.Round(c, bit) : c;
            }
            if (value.Contains("."))
                return ConvertStringToDoubleWithEn(value, bit);
            return ConvertStringToDoubleWithSystem(value, bit);
        }

        /// <summary>
        /// ConvertStringToDoubleWithCurentDotAndT汇率功能专用
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dot"></param>
        /// <param name="thousand"></param>
        /// <returns></returns>
        private static double ConvertStringToDoubleWithCurentDotAndT(string value, string dot, string thousand) {
            // Both the number and currency group separators are set. Double.Parse's default style
            // (Float plus AllowThousands) accepts them, so "1.234,5" parses with thousand ".".
            if (dot == "." || dot == ",") {
                var cult = new CultureInfo("en-US");
                cult.NumberFormat.NumberDecimalSeparator = dot;
                cult.NumberFormat.CurrencyGroupSeparator = thousand;
                cult.NumberFormat.NumberGroupSeparator = thousand;
                return Double.Parse(value, cult);
            }
            // For any other dot, the thousand argument is ignored and the thread culture's
            // separators apply.
            return ConvertStringToDoubleWithSystem(value);
        }

        //与ConvertDoubleToStringWithCurent对应
        public static double ConvertStringToDoubleWithCurent(string value) {
            // Calls with one argument bind to this overload. The default style accepts both the
            // "," group separator and an exponent.
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            return double.Parse(value, cult);
        }

        /// <summary>
        /// 以指定小数点格式进行转换 .调查数值转换专用
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dot"></param>
        /// <returns></returns>
        public static double ConvertStringToDoubleWithCurentDot(string value, string dot) {
            // This is the double counterpart of ConvertStringToDecimalWithCurentDot, with the same
            // fallback to the thread culture.
            if (dot == "." || dot == ",") {
                var cult = new CultureInfo("en-US");
                cult.NumberFormat.NumberDecimalSeparator = dot;
                return Double.Parse(value, cult);
            } else {
                return ConvertStringToDoubleWithSystem(value);
            }
        }
        //和其它语言类型精度分开，避免冲突
        public static float ConvertStringToFloatWithCurent(string value) {
            // float holds about 7 significant digits, so longer inputs lose precision.
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            return float.Parse(value, cult);
        }
        //与ConvertStringToDoubleWithCurentDot对配
        public static string ConvertDoubleToStringWithCurrentDot(double value, string dot) {
            // This is the inverse of ConvertStringToDoubleWithCurentDot; it uses the default
            // double format, so no group separators are written.
            if (dot == "." || dot == ",") {
                var cult = new CultureInfo("en-US");
                cult.NumberFormat.NumberDecimalSeparator = dot;
                return value.ToString(cult);
            } else {
                return ConvertDoubleToStringWithSystem(value);
            }
        }
        /// <summary>
        /// 包装器，避免ConvertStringToDoubleWithCurent中不能被解析的内容
        /// </summary>
        /// <param name="value"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static bool TryConvertStringToDoubleWithCurent(string value, out double d) {
            d = 0.0;
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            // The Float style rejects group separators, so text that
            // ConvertStringToDoubleWithCurent accepts, such as "1,234.5", can fail here and leave
            // d at 0.
            if (Double.TryParse(value, NumberStyles.Float, cult, out d))
                return true;
            return false;
        }
        //与ConvertStringToFloatWithCurent对应
        public static bool TryConvertStringToFloatWithCurent(string value, out float d) {
            d = 0;
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            // This follows the same Float-style rules as TryConvertStringToDoubleWithCurent, and d
            // is 0 on failure.
            if (float.TryParse(value, NumberStyles.Float, cult, out d))
                return true;
            return false;
        }
        //常用方法，精度字符转换。
        public static double ConvertStringToDoubleWithCurent(string value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            double d = Double.Parse(value, cult);
            // Rounding is half to even on the stored binary value.
            if (bit >= 0)
                d = Math.Round(d, bit);
            return d;
        }
        //转换精度
        public static double ConvertDoubleToDoubleWithBit(double value, int bit) {
            if (bit >= 0)
                return Double.Parse(value.ToString("0." + GetBits(bit)));
            return value;
        }
        //匹配的转换方法
        public static string ConvertDoubleToStringWithCurent(double value) {
            // A plain static call with one argument binds here, while
            // x.ConvertDoubleToStringWithCurent() binds to the extension below; both give the same
            // text when no bit is given.
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            return value.ToString(cult);
        }

        //写金额专用
        public static string ConvertDoubleToCurrencyStringWithCurent(double value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            if (bit < 0) bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            // This keeps trailing zeros, so 12.5 gives "12.50" under 2 currency digits.
            return value.ToString("f" + bit, cult);
        }

        // double按货币精度转换，去除末尾的0
		// 自写方法，bug改进20131113
        public static string ConvertDoubleToCurrencyStringWithCurent_Zero(double value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            if (bit < 0) bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            // The '#' digits drop trailing zeros, so with bit 2, 12.5 gives "12.5" and 12.0 gives
            // "12"; no group separators are written.
            return value.ToString("0."+GetBits(bit), cult);
        }

        //double转换成千分位数 123,445.789
		// 自写方法，bug改进20131113
        public static string ConvertDoubleToNCurrencyStringWithCurent(double value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            // This follows the same grouping rule as ConvertDecimalToNCurrencyStringWithCurent:
            // grouped "N" output unless the group separator equals currentDot.
            cult.NumberFormat.NumberGroupSeparator = CurrentCultureInfo.NumberFormat.NumberGroupSeparator;
            if (bit < 0) bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            if (CurrentCultureInfo.NumberFormat.NumberGroupSeparator != currentDot)
                return string.Format(cult, "{0:N" + bit + "}", value);
            return value.ToString("f" + bit, cult);
        }

        //写金额专用
        public static string ConvertDoubleToCurrencyStringWithEn(double value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            // The decimal point is always "."; only the digit count depends on the snapshot
            // culture.
            cult.NumberFormat.NumberDecimalSeparator = ".";
            if (bit < 0) bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            return value.ToString("f" + bit, cult);
        }

        //写金额专用
        public static string ConvertDoubleToCurrencyStringWithSystem(double value, int bit = -1) {
            if (bit < 0) bit = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            // This uses the thread culture's "N" format, including its group separators.
            return string.Format("{0:N" + bit + "}", value);
        }

        //按指定精度转换
        public static string ConvertDoubleToStringWithCurentBit(double value, int bit) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            // The bit argument is required here; a negative value gives the default double text.
            return bit < 0 ? value.ToString(cult) : value.ToString("0." + GetBits(bit), cult);
        }

        //2012-7-19 增加方法 用于数值转换为字符格式
        public static string ConvertFloatToStringWithCurent(float value) {
            CultureInfo cult = new CultureInfo("en-US");
            // This reads the property, which returns the same currentDot field used elsewhere.
            cult.NumberFormat.NumberDecimalSeparator = CurrentDot;
            return value.ToString(cult);
        }
        #endregion
        //通过位数获得”#“
        private static string GetBits(int bit) {
            // This returns bit '#' characters, so 3 gives "###" and the format "0.###". The
            // leading "0" keeps one integer digit (0.5 gives "0.5"), and the '#' digits are
            // dropped when zero. A bit of 0 or less gives an empty string; callers test bit < 0
            // first.
            string s = string.Empty;
            for (int i = 0; i < bit; i++) {
                s += "#";
            }
            return s;
        }
        #region double string
        /// <summary>
        /// 包含小数位数方法
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit">小数点后位数</param>
        /// <returns></returns>
        public static string ConvertDoubleToStringWithCurent(this double value, int bit = -1) {
            CultureInfo cult = new CultureInfo("en-US");
            cult.NumberFormat.NumberDecimalSeparator = currentDot;
            // This is an extension method, so both value.ConvertDoubleToStringWithCurent(2) and
            // the static call form work.
            return bit < 0 ? value.ToString(cult) : value.ToString("0." + GetBits(bit), cult);
        }
        //与ConvertStringToDoubleWithEn对使用
        public static string ConvertDoubleToStringWithEn(this double value, int bit = -1) {
            // This is an extension method that uses EnCultureInfo, so the output always has "."
            // and matches ConvertStringToDoubleWithEn.
            return bit < 0 ? value.ToString(EnCultureInfo) : value.ToString("0." + GetBits(bit), EnCultureInfo);
        }
        //与ConvertStringToDoubleWithSystem对
        public static string ConvertDoubleToStringWithSystem(double value, int bit = -1) {
            // The fallback branches of the CurentDot methods end here when the dot is neither "."
            // nor ",".
            return bit < 0 ? value.ToString() : value.ToString("0." + GetBits(bit));
        }
        /// <summary>
        /// 与ConvertDoubleToStringWithEn对应
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static double ConvertStringToDoubleWithEn(this string value, int bit = -1) {
            double d = new double();
            // Parsing uses EnCultureInfo, so "," is accepted only as a group separator: "1,234.5"
            // gives 1234.5.
            d = double.Parse(value, EnCultureInfo);
            if (bit >= 0)
                d = Math.Round(d, bit);
            return d;
        }
        //与ConvertDoubleToStringWithSystem相对应
        public static double ConvertStringToDoubleWithSystem(string value, int bit = -1) {
            double d = new double();
            // This uses the thread culture at call time; the other parsers use it as their
            // fallback.
            d = double.Parse(value);
            if (bit >= 0)
                d = Math.Round(d, bit);
            return d;
        }

        /// <summary>
        /// Calls with one argument bind to this overload. With 2 currency digits, 0.125 (exact in
        /// binary) rounds half to even to 0.12.
        /// </summary>
        public static double ConvertDoubleToDoubleWithCurrency(double value) {
            int a = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            return Math.Round(value, a);
        }

        /// <summary>
        /// 与货币相关的转换范例，后面参数表示自定义精度
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static double ConvertDoubleToDoubleWithCurrency(double value, int bit = -1) {
            int a = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            // Only exactly -1 selects the currency default. Math.Round on a double throws
            // ArgumentOutOfRangeException for digit counts outside 0 to 15.
            if (bit == -1) bit = a;
            return Math.Round(value, bit);
        }
        #endregion
        #region float string
        /// <summary>
        /// 以英文小数点格式转换，参数传入则代表保留位数
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static string ConvertFloatToStringWithEn(this float value, int bit = -1) {
            // This is an extension on float that uses EnCultureInfo, so the output always has "."
            // and matches ConvertStringToFloatWithEn.
            return bit < 0 ? value.ToString(EnCultureInfo) : value.ToString("0." + GetBits(bit), EnCultureInfo);
        }
        //与ConvertFloatToStringWithEn 相对应
        public static string ConvertFloatToStringWithSystem(float value, int bit = -1) {
            // This uses the thread culture at call time and is the inverse of
            // ConvertStringToFloatWithSystem.
            return bit < 0 ? value.ToString() : value.ToString("0." + GetBits(bit));
        }
        /// <summary>
        /// 与ConvertFloatToStringWithEn匹配的方法
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static float ConvertStringToFloatWithEn(string value, int bit = -1) {
            float f = new float();
            // Rounding happens in double and is then narrowed to float, so the result is the
            // nearest float, not an exact decimal value.
            f = float.Parse(value, EnCultureInfo);
            if (bit >= 0)
                f = (float)Math.Round(f, bit);
            return f;
        }
        //与 ConvertFloatToStringWithSystem 相对应
        public static float ConvertStringToFloatWithSystem(string value, int bit = -1) {
            float f = new float();
            // This parses with the thread culture, then rounds in double and narrows back to
            // float.
            f = float.Parse(value);
            if (bit >= 0)
                f = (float)Math.Round(f, bit);
            return f;
        }

        /// <summary>
        /// The value is rounded in double to the snapshot's currency digits before being narrowed
        /// to float.
        /// </summary>
        public static float ConvertDoubleToFloatWithCurrency(double value) {
            int a = CurrentCultureInfo.NumberFormat.CurrencyDecimalDigits;
            return (float)Math.Round(value, a);
        }
        #endregion
        #region date string
        /// <summary>
        /// 长式转换模式,此处使用英文模式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertDateToLongStringWithEn(DateTime value) {
            // "D" reads the LongDatePattern that the static constructor set to MM/dd/yyyy, so this
            // gives the same text as the short date.
            return value.ToString("D", EnCultureInfo);
        }
        public static string ConvertDateToLongStringWithSystem(DateTime value) {
            // This uses the thread culture's long date pattern, which usually includes the month
            // name.
            return value.ToString("D");
        }
        /// <summary>
        /// 一长式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertTimeToLongStringWithSystem(DateTime value) {
            // "T" uses the thread culture's long time pattern at call time.
            return value.ToString("T");
        }
        public static string ConvertTimeToShortStringWithSystem(DateTime value) {
            return value.ToString("t");
        }
        public static string ConvertTimeToShortStringWithEn(DateTime value) {
            // Because of the static constructor, "t" includes seconds in 24-hour form here.
            return value.ToString("t", EnCultureInfo);
        }
        public static string ConvertTimeToLongStringWithEn(DateTime value) {
            // This gives the same HH:mm:ss text as the short version.
            return value.ToString("T", EnCultureInfo);
        }
        /// <summary>
        /// 短式转换模式,此处使用英文模式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertDateToShortStringWithEn(DateTime value) {
            // "d" gives MM/dd/yyyy from the pattern set in the static constructor.
            return value.ToString("d", EnCultureInfo);
        }
        public static string ConvertDateToShortStringWithSystem(DateTime value) {
            return value.ToString("d");
        }
        /// <summary>
        /// 长式,使用英文模式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertDateTimeToLongStringWithEn(DateTime value) {
            // "F" uses EnCultureInfo's full date-time pattern.
            return value.ToString("F", EnCultureInfo);
        }
        public static string ConvertDateTimeToLongStringWithSystem(DateTime value) {
            return value.ToString("F");
        }
        public static string ConvertDateTimeToShortStringWithEn(DateTime value) {
            // An explicit pattern makes the text independent of "G"; "/" and ":" print as
            // EnCultureInfo's date and time separators.
            return value.ToString("MM/dd/yyyy HH:mm:ss", EnCultureInfo);
        }
        public static string ConvertDateTimeToShortStringWithSystem(DateTime value) {
            // "G" combines the thread culture's short date with its long time.
            return value.ToString("G");
        }
        //将英文字符串转换为时间格式
        public static DateTime ConvertStringToDateTimeWithEn(string value) {
            // Numeric dates are read month first, as the static constructor's patterns write them.
            // Unparseable text throws FormatException.
            return DateTime.Parse(value, EnCultureInfo);
        }
        //将当前字符转换为当前模式的时间格式
        public static DateTime ConvertStringToDateTimeWithSystem(string value) {
            // This uses the thread culture at call time, so the day and month order depends on
            // that culture.
            return DateTime.Parse(value);
        }
        #endregion

        public static string ToLongStringWithEn(this DateTime dateTime) {
            // This extension form lets a DateTime call the long "F" English format directly.
            return ConvertDateTimeToLongStringWithEn(dateTime);
        }
        public static string ToShortStringWithEn(this DateTime dateTime) {
            // This extension form gives the fixed MM/dd/yyyy HH:mm:ss text.
            return ConvertDateTimeToShortStringWithEn(dateTime);
        }
    }
}
