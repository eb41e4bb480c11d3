/*
 * Central static store of driver settings: two runtime flags, a restore callback, and folder and
 * file paths all built from one user-data root. Each path property joins the root with fixed
 * directory and file names, using backslashes, at the moment it is read, so changing
 * AppUserDataPath moves every later path, including the ColorantGroupName that ColorantGroupConfig
 * loads and saves. The extension properties return bare suffixes, which GetDispenserImgPath
 * appends to a dispenser code.
 */
using System;
using System.Configuration;

namespace SollaTra.ColorExpert.Driver.Config
{
    internal static class Configuration
    {
        /// <summary>
        /// Plain settable flags with no logic attached; nothing in this class reads them.
        /// </summary>
        public static bool IsServiceTmpConfig { get; set; }

        public static bool IsScanAddingColor { get; set; }

        /// <summary>
        /// DriverAppUserDataPath
        /// </summary>
        public static string AppUserDataPath
        {
            get { return _appuserdatapath; }
            // Trailing backslashes are trimmed so the joins below never double them: setting
            // "D:\Data\" stores "D:\Data", and ColorantGroupName then reads
            // "D:\Data\Driver\ColorantGroupConfig.XML". TrimEnd throws on null, so the value must
            // be a string.
            set { _appuserdatapath = value.TrimEnd('\\'); }
        }

        /// <summary>
        /// LanguagePath
        /// </summary>
        public static string LanguagePath
        {
            // Language sits directly under the root, while every other path goes through the
            // Driver directory.
            get { return _appuserdatapath + "\\" + _languagedirectory; }
        }

        /// <summary>
        /// DriverConfigPath
        /// </summary>
        public static string DriverConfigPath
        {
            // Every dispenser folder and XML config path below repeats this same join instead of
            // reading this property, so they agree only because they share _driverdirectory.
            get { return _appuserdatapath + "\\" + _driverdirectory; }
        }

        /// <summary>
        /// DispensersPath
        /// </summary>
        internal static string DispensersPath
        {
            // Dispensers and DispenserTemplates are folders under Driver; the XML config names
            // below are files directly in Driver.
            get { return _appuserdatapath + "\\" + _driverdirectory + "\\" + _dispenserdirectory; }
        }

        /// <summary>
        /// DispenserTempDirectory
        /// </summary>
        internal static string DispenserTempsPath
        {
            get { return _appuserdatapath + "\\" + _driverdirectory + "\\" + _dispensertempsdirectory; }
        }

        /// <summary>
        /// DispensersConfigName
        /// </summary>
        internal static string DispensersConfigName
        {
            get { return _appuserdatapath + "\\" + _driverdirectory + "\\" + _dispensersfile; }
        }

        /// <summary>
        /// CalibratorConfigName
        /// </summary>
        internal static string CalibratorConfigName
        {
            get { return _appuserdatapath + "\\" + _driverdirectory + "\\" + _calibratorfile; }
        }

        /// <summary>
        /// SCMParamsConfigName
        /// </summary>
        internal static string SCMParamsConfigName
        {
            get { return _appuserdatapath + "\\" + _driverdirectory + "\\" + _scmparamsfile; }
        }

        /// <summary>
        /// ResultCodesName
        /// </summary>
        internal static string ResultCodesName
        {
            get { return _appuserdatapath + "\\" + _driverdirectory + "\\" + _resultcodesfile; }
        }

        /// <summary>
        /// ColorantGroupName
        /// </summary>
        internal static string ColorantGroupName
        {
            get { return _appuserdatapath + "\\" + _driverdirectory + "\\" + _colorantgroupfile; }
        }

        /// <summary>
        /// MixingCabinetsName
        /// </summary>
        internal static string MixingCabinetsName
        {
            get { return _appuserdatapath + "\\" + _driverdirectory + "\\" + _mixingcabinetsfile; }
        }

        /// <summary>
        /// CCAExtension
        /// </summary>
        internal static string CCAExtension
        {
            // Extensions include the leading dot and are upper case, so they are appended straight
            // to a name, as GetDispenserImgPath does with PNGExtension.
            get { return _ccaextension; }
        }

        /// <summary>
        /// CALExtension
        /// </summary>
        internal static string CALExtension
        {
            get { return _calextension; }
        }

        /// <summary>
        /// LEVExtension
        /// </summary>
        internal static string LEVExtension
        {
            get { return _levextension; }
        }

        /// <summary>
        /// PTExtension
        /// </summary>
        internal static string PTExtension
        {
            get { return _ptextension; }
        }

        /// <summary>
        /// SCMPExtension
        /// </summary>
        internal static string SCMPExtension
        {
            get { return _scmpextension; }
        }

        /// <summary>
        /// PNGExtension
        /// </summary>
        internal static string PNGExtension
        {
            get { return _pngextension; }
        }

        /// <summary>
        /// RestoreConfigFunc
        /// </summary>
        public static Func<string, bool> RestoreConfigFunc { internal get; set; }

        public static string GetDispenserImgPath(string dispensercode)
        {
            // The dispenser code names both a subfolder and the image file. Example with root
            // "D:\Data" and code "D1": "D:\Data\Driver\Dispensers\D1\D1.PNG". The code is not
            // checked, and string concatenation turns a null code into an empty segment, so a path
            // is still returned.
            return DispensersPath + "\\" + dispensercode + "\\" + dispensercode + PNGExtension;
        }

        #region Fields

        /// <summary>
        /// default DriverAppUserDataPath
        /// </summary>
        static string _appuserdatapath = @"C:\ProgramData\SollaTra\UserData";

        /// <summary>
        /// Language
        /// </summary>
        static string _languagedirectory = "Language";

        /// <summary>
        /// DriverConfig
        /// </summary>
        static string _driverdirectory = "Driver";
        
        /// <summary>
        /// DispensersConfig
        /// </summary>
        static string _dispenserdirectory = @"Dispensers";

        /// <summary>
        /// DispenserTemplates
        /// </summary>
        static string _dispensertempsdirectory = "DispenserTemplates";

        /// <summary>
        /// DispensersConfigName
        /// </summary>
        static string _dispensersfile = @"DispensersConfig.XML";

        /// <summary>
        /// Calibrator
        /// </summary>
        static string _calibratorfile = @"CalibratorConfig.XML";

        /// <summary>
        /// CCAExtension
        /// </summary>
        static string _ccaextension = ".CCA";

        /// <summary>
        /// CALExtension
        /// </summary>
        static string _calextension = ".CAL";

        /// <summary>
        /// SCMParamsConfigName
        /// </summary>
        static string _scmparamsfile = @"SCMParamsConfig.XML";

        /// <summary>
        /// LEVExtension
        /// </summary>
        static string _levextension = ".LEV";

        /// <summary>
        /// PTExtension
        /// </summary>
        static string _ptextension = ".PT";

        /// <summary>
        /// SCMPExtension
        /// </summary>
        static string _scmpextension = ".SCMP";

        /// <summary>
        /// PNGExtension
        /// </summary>
        static string _pngextension = ".PNG";

        /// <summary>
        /// ResultCodesConfig
        /// </summary>
        static string _resultcodesfile = @"ResultCodesConfig.XML";

        /// <summary>
        /// ColorantGroupConfig
        /// </summary>
        static string _colorantgroupfile = @"ColorantGroupConfig.XML";

        /// <summary>
        /// MixingCabinetsConfig
        /// </summary>
        static string _mixingcabinetsfile = @"MixingCabinetsConfig.XML";

        #endregion
    }
}
