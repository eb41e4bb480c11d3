/*
 * Maps interface message keys to their English default texts, and defines the key constants that
 * this mapping and other code use. InterfaceDefaultLanguage's static constructor creates one
 * string-to-string dictionary. It fills it with 130 entries, one for each key field of
 * InterfaceMessageKeys, InterfaceValidKeys and InterfaceExceptionKeys. The key classes hold only
 * static readonly strings: menu keys whose value is their own field name, task names stored as
 * plain words, and coded values in numbered series. DriverValidKeys and DACCValidKeys define
 * further coded keys the same way, but the dictionary gets no entry for them. Because all three
 * Interface classes feed one dictionary, every key value among them must differ.
 */
using SollaTra.ColorExpert.LanguageKeys;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;

namespace SollaTra.ColorExpert.LanguageKeys
{
    /// <summary>
    /// 界面句默认语言
    /// </summary>
    static class InterfaceDefaultLanguage
    {
        /// <summary>
        /// 默认语言句
        /// </summary>
        public static Dictionary<string, string> DefaultLanguage;

        /// <summary>
        /// Runs once, before the first access to DefaultLanguage, and the runtime lets only one
        /// thread run it. If any Add in InitDefaultLanguge throws, for example on a repeated key,
        /// the runtime wraps the error in TypeInitializationException. Every later use of this
        /// class then throws again for the life of the process, so one bad key blocks all default
        /// texts, not just its own.
        /// </summary>
        static InterfaceDefaultLanguage()
        {
            // The dictionary must exist before InitDefaultLanguge runs, since that method calls
            // Add on this field; with the two steps swapped, the first Add would hit a null
            // reference. It uses the default string comparer, which is ordinal and case-sensitive,
            // so "interface_main_help" would not find the entry stored under
            // "Interface_Main_Help".
            DefaultLanguage = new Dictionary<string, string>();
            // Fills the new dictionary in place; nothing is returned, and the field is the only
            // place the entries are kept.
            InitDefaultLanguge();
        }
        /// <summary>
        /// Adds one entry per key with Dictionary.Add, which throws ArgumentException when a key is
        /// already present rather than overwriting it. The entries come in groups: main menu
        /// captions, coded messages, task names, validation texts and one exception text. Insertion
        /// order has no effect on lookups. A caller reading a text with the indexer gets
        /// KeyNotFoundException for an absent key, while TryGetValue returns false instead.
        /// </summary>
        private static void InitDefaultLanguge()
        {
            // Menu keys store their own field name as the value, so this entry is found with the
            // string "Interface_Main_MenuMaintenanc" and yields "Maintenance"; the key string
            // matches the field name letter for letter.
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuMaintenanc, "Maintenance");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuJobStatus, "Working Status");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuTaskQueue, "Task Queue");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuSystemSetting, "System Setting");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuDataManager, "Data Manager");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuPasswordManager, "Password");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuLogOn, "Log In");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuLogout, "Log Out");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuAbout, "About");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuExit, "Exit");
            // ManualDispense, ExternalTools and Help use the same name-as-value scheme as the menu
            // keys above, even though their field names leave out the Menu part.
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_ManualDispense, "Manual Dispense");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_ExternalTools, "External Tools");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_Help, "Help");
            // Backup and Restore are short captions; the longer result messages for the same
            // actions come later under the coded keys E0421043 to E0421046.
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuDataBackup, "Backup");
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_MenuDataRestore, "Restore");
            // Last of the 16 name-valued menu entries; its caption is one word with no space,
            // stored exactly as written.
            DefaultLanguage.Add(InterfaceMessageKeys.Interface_Main_TaskManager, "TaskManager");

            // First of the coded message entries; lookups go by the value E0421001, so the field
            // name has no effect on which text is returned.
            DefaultLanguage.Add(InterfaceMessageKeys.AuthManager_ChangePassword_Succeed, "Login Successfully");
            DefaultLanguage.Add(InterfaceMessageKeys.AuthManager_ChangePassword_Failed, "Login Failed");
            DefaultLanguage.Add(InterfaceMessageKeys.Common_Edit_Succeed, "Update Successfully");
            // The value jumps from E0421003 to E0421006; no key in this document uses E0421004 or
            // E0421005.
            DefaultLanguage.Add(InterfaceMessageKeys.Common_Edit_Failed, "Update Failed");
            DefaultLanguage.Add(InterfaceMessageKeys.Common_Creat_Failed, "Creat Failed");
            DefaultLanguage.Add(InterfaceMessageKeys.Common_Delete_Failed, "Delete Failed");
            DefaultLanguage.Add(InterfaceMessageKeys.ToolsSetting_IsDelete, "Is Delete?");
            DefaultLanguage.Add(InterfaceMessageKeys.DataManager_Import_Succeed, "Delete Successfully");

            // Start-up progress texts take E0421011 to E0421018 without gaps; trailing ellipses
            // and full stops are part of each stored text.
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_StartInitDriver, "Start init driver...");
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_StartInitLink, "Start init link...");
            // A question text; the dictionary stores only the sentence, and the Main_Show_Question
            // entry further down holds the separate caption word.
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_Quit, "Are you sure you want to quit the software?");
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_Initialization_Succeed, "Soft initialization completed.");
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_Listening_Failed, "Start listening error.");
            // The text holds a composite-format placeholder {0}. Passed through string.Format with
            // one argument, that argument replaces {0}. Passed with no argument, it throws
            // FormatException. Shown without formatting, the braces appear literally.
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_MutexSofts_Failed, "Please run ColorLink 3 after closing {0}.");
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_File_IsNotExist, "File is NotExist");
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_StartInitConfigs, "Start init configs...");
            // Main_Show_Information to Main_Show_Question take E0421020 to E0421023 in order; no
            // key here uses E0421019.
            DefaultLanguage.Add(InterfaceMessageKeys.Main_Show_Information, "Information");
            DefaultLanguage.Add(InterfaceMessageKeys.Main_Show_Warning, "Warning");
            DefaultLanguage.Add(InterfaceMessageKeys.Main_Show_Error, "Error");
            DefaultLanguage.Add(InterfaceMessageKeys.Main_Show_Question, "Question");
            // ImportColorantsFail is E0421024; the related texts ImportColorantsFail_NoColorants,
            // _ColorantsNumber and _FileBeingOccupiedOrFileCorruption have their own keys further
            // on, so each failure reason has separate text.
            DefaultLanguage.Add(InterfaceMessageKeys.ImportColorantsFail, "Import Colorants Fail");
            // No key in this document uses E0421025; this entry continues at E0421026.
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_NeedCloseSoftware, "Starting this tool will exit the current software. Do you want to continue?");
            // MaintenanceWindow_Title and WorkStatusWindow_Title share the same key documentation
            // but have distinct values, E0421027 and E0421028, so each window gets its own title.
            DefaultLanguage.Add(InterfaceMessageKeys.MaintenanceWindow_Title, "Maintenance");
            DefaultLanguage.Add(InterfaceMessageKeys.WorkStatusWindow_Title, "Work status");
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_OpenExtTool_Fail, "Open ExtTool Failed");
            // The key's documentation describes three placeholders, {0} to {2}, but this default
            // English text has none. string.Format ignores arguments that the format does not
            // reference, so formatting this text with three values returns it unchanged.
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_DispenserDone, "Dispenser Complete");
            DefaultLanguage.Add(InterfaceMessageKeys.SystemSetting_RestartSoftware, "The software running mode has been changed and the software needs to be restarted!");

            DefaultLanguage.Add(InterfaceMessageKeys.ImportColorantsFail_NoColorants, "Import file has no color paste information");
            DefaultLanguage.Add(InterfaceMessageKeys.ImportColorantsFail_ColorantsNumber, "Data exception in line {0} of imported file");

            // E0421034 to E0421036 are the queue texts; the first is a question and the other two
            // are plain notices.
            DefaultLanguage.Add(InterfaceMessageKeys.FormulaQueue_ClearFormula, "Is Clear Queue?");
            DefaultLanguage.Add(InterfaceMessageKeys.FormulaQueue_UnselectedRows, "Unselected Rows");
            DefaultLanguage.Add(InterfaceMessageKeys.FormulaQueue_NoDataInTheQueue, "No Data In The Queue");
            // This key, E0421037, differs from DACCValidKeys.InputLeastOneColorVolume, V0304006,
            // so a lookup with the DACC value does not find this text; only the Interface key is
            // registered.
            DefaultLanguage.Add(InterfaceMessageKeys.ManualFormula_InputLeastOneColorVolume, "Input Least One Color Volume");
            DefaultLanguage.Add(InterfaceMessageKeys.ManualFormula_ManualDispensingError, "Manual Dispensing Some Exception Has Occurred");
            // The drive letter is part of the stored text itself, not a placeholder, so no
            // formatting argument changes it.
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_DiskspaceInsufficient, "C disk space is insufficient, the software can not run normally");
            DefaultLanguage.Add(InterfaceMessageKeys.ImportColorantsFail_FileBeingOccupiedOrFileCorruption, "File Being Occupied Or File Corruption");
            DefaultLanguage.Add(InterfaceMessageKeys.ManualFormula_NextFormula, "A new formula has been added.");
            DefaultLanguage.Add(InterfaceMessageKeys.UDCP_ProgressShow, "Dispense progress is as follows");
            // Backup and restore results take E0421043 to E0421046; success and failure each have
            // their own key, so a caller picks the text by outcome.
            DefaultLanguage.Add(InterfaceMessageKeys.DataBackupWindow_BackupSucceed, "Data Backup Succeed");
            DefaultLanguage.Add(InterfaceMessageKeys.DataBackupWindow_BackupFiled, "Data Backup Filed");
            DefaultLanguage.Add(InterfaceMessageKeys.DataRestore_RestoreSucceed, "Data Restore Succeed");
            DefaultLanguage.Add(InterfaceMessageKeys.DataRestore_RestoreFailed, "Data Restore Failed");
            DefaultLanguage.Add(InterfaceMessageKeys.MainWindow_Admin, "Software must be opened with administrative privileges");
            // E0421048 and E0421049 are conflict notices; both are full sentences, with their
            // punctuation stored as part of the value.
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtrolsSetting_ExistingKey, "Existing Config Name,Please choose again.");
            DefaultLanguage.Add(InterfaceMessageKeys.SoftSetting_AllExisting, "FormulaQueue And ModifyFormula,Can't open at the same time!");
            // Formula-analysis results take E0421050 to E0421052; a fourth analysis code,
            // AnalysisErrorCode_ColorantsUnitNotContains, sits at E0421069 further down.
            DefaultLanguage.Add(InterfaceMessageKeys.AnalysisErrorCode_NoneColorants, "Formula no colorants Or colorants are all 0 !");
            DefaultLanguage.Add(InterfaceMessageKeys.AnalysisErrorCode_AnalysisError, "Formula Analysis Error!");
            DefaultLanguage.Add(InterfaceMessageKeys.AnalysisErrorCode_ColorantsAmountTooMuch, "Formula colorants amount too much!");
            // E0421053 and E0421054 are the two manual-addition prompts; each ends with a request
            // sentence and carries no placeholder for the list of items.
            DefaultLanguage.Add(InterfaceMessageKeys.ManualMixColorant_NoAutoDispensing, "There is no automatic toner for the current task. Please add the following toner manually!");
            DefaultLanguage.Add(InterfaceMessageKeys.ManualMixColorant_ManualDispensing, "The current color matching task contains the color paste that needs to be added manually. Please add the following color paste manually!");
            // Task name keys hold a plain word that equals the English text, so
            // DefaultLanguage["AddBackFlowJob"] returns "AddBackFlowJob". These twelve entries are
            // the only ones whose key and default value are the same string.
            DefaultLanguage.Add(InterfaceMessageKeys.Task_AddBackFlowJob, "AddBackFlowJob");
            DefaultLanguage.Add(InterfaceMessageKeys.Task_AddAgitateJob, "AddAgitateJob");
            DefaultLanguage.Add(InterfaceMessageKeys.Task_AddAllPurgeJob, "AddAllPurgeJob");
            // Because these keys are plain words rather than codes, a new name-valued key must not
            // reuse any of them, for example "Prompt", or the static constructor fails on the
            // duplicate.
            DefaultLanguage.Add(InterfaceMessageKeys.Task_Prompt, "Prompt");
            DefaultLanguage.Add(InterfaceMessageKeys.Task_InnerExhaustAir, "InnerExhaustAir");
            DefaultLanguage.Add(InterfaceMessageKeys.Task_ExhaustAir, "ExhaustAir");
            // OnSystemRun through OnRunWeekly form one run of trigger names; their order here,
            // Daily, Monthly, Weekly, matches the field order in InterfaceMessageKeys and has no
            // effect on lookups.
            DefaultLanguage.Add(InterfaceMessageKeys.Task_OnSystemRun, "OnSystemRun");
            DefaultLanguage.Add(InterfaceMessageKeys.Task_OnSystemLogon, "OnSystemLogon");
            DefaultLanguage.Add(InterfaceMessageKeys.Task_OnRunOnce, "OnRunOnce");
            DefaultLanguage.Add(InterfaceMessageKeys.Task_OnRunDaily, "OnRunDaily");
            DefaultLanguage.Add(InterfaceMessageKeys.Task_OnRunMonthly, "OnRunMonthly");
            DefaultLanguage.Add(InterfaceMessageKeys.Task_OnRunWeekly, "OnRunWeekly");
            // Task_Enabled is coded as E0421055 even though it sits among the plain task names;
            // its text is independent of them.
            DefaultLanguage.Add(InterfaceMessageKeys.Task_Enabled, "Enable or Disable Filed");
            // Value E0421069 is added here, ahead of E0421056 to E0421068 below. Dictionary
            // lookups do not depend on insertion order, but enumerating a Dictionary is not
            // guaranteed to follow any order, so code that lists all entries cannot rely on this
            // sequence.
            DefaultLanguage.Add(InterfaceMessageKeys.AnalysisErrorCode_ColorantsUnitNotContains, "The colorants unit in the protocol file does not exist in the software!");

            // The custom protocol tool texts take E0421056 to E0421068 without gaps.
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_IsCloseSoftWare, "Is Close SoftWare?");
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_Firststep, "First step：Load File");
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_Secondstep, "Second step: Set Template Information");
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_Thirdstep, "Third step：Test Extract information");
            // Button captions Next and End are E0421060 and E0421061; they are short labels,
            // unlike the step texts above.
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_BtnNext, "Next");
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_BtnEnd, "End");
            // The five type captions from INI to XML use E0421062 to E0421066 in the order listed;
            // each is a fixed sentence with the type name built in, not a placeholder.
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_CustomTypeINI, "Current Protrol Type:INI");
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_CustomTypeTXT, "Current Protrol Type:TXT");
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_CustomTypeEXCEL, "Current Protrol Type:EXCEL");
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_CustomTypeCSV, "Current Protrol Type:CSV");
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_CustomTypeXML, "Current Protrol Type:XML");
            // E0421067 and E0421068 close the coded message run; the highest value, E0421069, was
            // added earlier.
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_CustomTypeExcelNoSheet, "Sheet table not obtained");
            DefaultLanguage.Add(InterfaceMessageKeys.CustomProtocolsTool_CustomTypeLoadExcelFailed, "Protrols File Load Failed");

            // Validation texts follow, E0431001 to E0431036 in unbroken order, one for each field
            // of InterfaceValidKeys. They start with E043 rather than the E042 of the message
            // codes, so the two series cannot collide.
            DefaultLanguage.Add(InterfaceValidKeys.AuthManager_Logon_NullPassword, "Blank Password");
            DefaultLanguage.Add(InterfaceValidKeys.AuthManager_ChangePassword_NullPassword, "Blank Old Password");
            DefaultLanguage.Add(InterfaceValidKeys.AuthManager_ChangePassword_PasswordEroor, "Old Password Error");
            DefaultLanguage.Add(InterfaceValidKeys.AuthManager_ChangePassword__RequiredNewPassword, "Blank New Password");
            DefaultLanguage.Add(InterfaceValidKeys.AuthManager_ChangePassword__ConfirmPassword, "Password and Confirm Password do not match");
            DefaultLanguage.Add(InterfaceValidKeys.Colorants_Valid_Required_ColorantsCode, "Color Code cannot be empty");
            DefaultLanguage.Add(InterfaceValidKeys.Colorants_Valid_Required_ColorantsName, "Color Name cannot be empty");
            DefaultLanguage.Add(InterfaceValidKeys.Colorants_Valid_Required_ColorantsType, "Color Type cannot be empty");
            // This key carries only an emptiness text; its documentation also forbids values below
            // zero, but that rule is not part of this string.
            DefaultLanguage.Add(InterfaceValidKeys.Colorants_Valid_Zero_Density, "Color Density cannot be empty");
            DefaultLanguage.Add(InterfaceValidKeys.Unit_Valid_Required_UnitName, "Unit Name cannot be empty");
            DefaultLanguage.Add(InterfaceValidKeys.Unit_Valid_Required_UnitRatio, "Unit Ratio cannot be empty");
            DefaultLanguage.Add(InterfaceValidKeys.Unit_Valid_Required_UnitPrecision, "Unit Precision cannot be empty");
            DefaultLanguage.Add(InterfaceValidKeys.Unit_Valid_Required_UnitType, "Unit Type cannot be empty");
            DefaultLanguage.Add(InterfaceValidKeys.ToolsDetailed_Name, "Tool Name cannot be empty");
            DefaultLanguage.Add(InterfaceValidKeys.ToolsDetailed_Link, "Tool Directory Address cannot be empty");
            DefaultLanguage.Add(InterfaceValidKeys.CreateColorantsFail_ExistingColorant, "Existing Colorant");
            DefaultLanguage.Add(InterfaceValidKeys.CreateUnitFail_ExistingUnit, "Existing Unit");
            DefaultLanguage.Add(InterfaceValidKeys.CreateToolsFail_ExistingToolName, "Existing Tool Name");
            // The range texts name no bounds; the limits given in the key documentation are not in
            // the stored strings, so a change to a limit does not touch these entries.
            DefaultLanguage.Add(InterfaceValidKeys.RatioNotInTheNormalRange, "Ratio Not In The Normal Range");
            DefaultLanguage.Add(InterfaceValidKeys.DensityNotInTheNormalRange, "Density Not In The Normal Range");
            // Task validation keys from E0431021 onward share the Task_ prefix with message keys
            // such as Task_OnRunDaily, but their values are codes, so the shared prefix alone does
            // not make two keys clash.
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullName, "Task name is null");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullBaseName, "Basic task name is null");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullTriggerType, "Trigger type is null");
            // The field names keep the spelling Inteval as they stand; only the values E0431024 to
            // E0431026 matter to lookups.
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullDayInteval, "Day interval is null");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullWeekInteval, "Week inteval is null");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullMonthInteval, "Month inteval is null");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullWeekExecute, "Choose a day");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullMonthExecute, "Choose a month");
            // Task_ExistName and Task_NoExistName are opposites with separate codes, E0431029 and
            // E0431030, so the two outcomes never share text.
            DefaultLanguage.Add(InterfaceValidKeys.Task_ExistName, "Same task name exists");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NoExistName, "Task name does not exist");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullStartDate, "Start date is null");
            // The start time has separate texts for its hour and minute parts, under E0431032 and
            // E0431033.
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullStartHour, "Start hour is null");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullStartTime, "Start minute is null");
            DefaultLanguage.Add(InterfaceValidKeys.Task_NullEndDate, "End date is null");
            // E0431035 is the one task text that relates two fields; it compares two dates rather
            // than reporting a missing value.
            DefaultLanguage.Add(InterfaceValidKeys.Task_StartThanEndDate, "Start date is later than the end date");
            // Last validation entry, E0431036; its field has no documentation comment in
            // InterfaceValidKeys.
            DefaultLanguage.Add(InterfaceValidKeys.CustomProtocolsTool_FilePathIsNull, "FilePath Is Null");

            // The single exception text, keyed by E0411001 from InterfaceExceptionKeys; adding it
            // last keeps the groups apart, but any position would give the same lookup.
            DefaultLanguage.Add(InterfaceExceptionKeys.AuthManager_Logon_PasswordError, "Password Error");


        }

    }

    /// <summary>
    /// 界面返回状态异常检查key
    /// </summary>
    static class InterfaceExceptionKeys
    {
        /// <summary>
        /// 登录密码错误
        /// </summary>
        public static readonly string AuthManager_Logon_PasswordError
            = "E0411001";
    }

    /// <summary>
    /// 界面验证key
    /// </summary>
    static class InterfaceValidKeys
    {
        /// <summary>
        /// 登入密码不能为空
        /// </summary>
        public static readonly string AuthManager_Logon_NullPassword
            = "E0431001";
        /// <summary>
        /// 旧密码不能为空
        /// </summary>
        public static readonly string AuthManager_ChangePassword_NullPassword
            = "E0431002";
        /// <summary>
        /// 旧密码错误
        /// </summary>
        public static readonly string AuthManager_ChangePassword_PasswordEroor
            = "E0431003";
        /// <summary>
        /// 新密码不能为空
        /// </summary>
        public static readonly string AuthManager_ChangePassword__RequiredNewPassword
            = "E0431004";
        /// <summary>
        /// 确认密码不能为空
        /// </summary>
        public static readonly string AuthManager_ChangePassword__ConfirmPassword
            = "E0431005";
        /// <summary>
        /// 色浆代码不能为空
        /// </summary>
        public static readonly string Colorants_Valid_Required_ColorantsCode
            = "E0431006";
        /// <summary>
        /// 色浆名称不能为空
        /// </summary>
        public static readonly string Colorants_Valid_Required_ColorantsName
            = "E0431007";
        /// <summary>
        /// 色浆类型不能为空
        /// </summary>
        public static readonly string Colorants_Valid_Required_ColorantsType
            = "E0431008";
        /// <summary>
        /// 色浆密度不能为空，且不能小于0
        /// </summary>
        public static readonly string Colorants_Valid_Zero_Density
            = "E0431009";
        /// <summary>
        /// 单位名称不能为空
        /// </summary>
        public static readonly string Unit_Valid_Required_UnitName
            = "E0431010";
        /// <summary>
        /// 单位比例不能为空，且不能小于0
        /// </summary>
        public static readonly string Unit_Valid_Required_UnitRatio
            = "E0431011";
        /// <summary>
        /// 单位小数位数不能为空，且不能小于0
        /// </summary>
        public static readonly string Unit_Valid_Required_UnitPrecision
            = "E0431012";
        /// <summary>
        /// 单位类型不能为空
        /// </summary>
        public static readonly string Unit_Valid_Required_UnitType
            = "E0431013";
        /// <summary>
        /// 工具名称不能为空
        /// </summary>
        public static readonly string ToolsDetailed_Name
            = "E0431014";
        /// <summary>
        /// 工具目录地址不能为空
        /// </summary>
        public static readonly string ToolsDetailed_Link
            = "E0431015";
        /// <summary>
        /// 该色浆已存在
        /// </summary>
        public static readonly string CreateColorantsFail_ExistingColorant
            = "E0431016";
        /// <summary>
        /// 该单位已存在
        /// </summary>
        public static readonly string CreateUnitFail_ExistingUnit
            = "E0431017";
        /// <summary>
        /// 该工具名称已存在
        /// </summary>
        public static readonly string CreateToolsFail_ExistingToolName
            = "E0431018";
        /// <summary>
        /// 比例不能小于0.001或大于1000
        /// </summary>
        public static readonly string RatioNotInTheNormalRange 
            = "E0431019";
        /// <summary>
        /// 密度不能小于0.01或大于50
        /// </summary>
        public static readonly string DensityNotInTheNormalRange
            = "E0431020";
        /// <summary>
        /// 任务名称为空
        /// </summary>
        public static readonly string Task_NullName
            = "E0431021";
        /// <summary>
        /// 基类任务名称为空
        /// </summary>
        public static readonly string Task_NullBaseName
            = "E0431022";
        /// <summary>
        /// 触发类型为空
        /// </summary>
        public static readonly string Task_NullTriggerType
            = "E0431023";
        /// <summary>
        /// 天数为空
        /// </summary>
        public static readonly string Task_NullDayInteval
            = "E0431024";
        /// <summary>
        /// 周数为空
        /// </summary>
        public static readonly string Task_NullWeekInteval
            = "E0431025";
        /// <summary>
        /// 月数为空
        /// </summary>
        public static readonly string Task_NullMonthInteval
            = "E0431026";
        /// <summary>
        /// 每周执行日为空
        /// </summary>
        public static readonly string Task_NullWeekExecute
            = "E0431027";
        /// <summary>
        /// 每月执行月份为空
        /// </summary>
        public static readonly string Task_NullMonthExecute
            = "E0431028";
        /// <summary>
        /// 任务已存在
        /// </summary>
        public static readonly string Task_ExistName
            = "E0431029";
        /// <summary>
        /// 任务名称不存在
        /// </summary>
        public static readonly string Task_NoExistName
            = "E0431030";
        /// <summary>
        /// 开始日期不能为空
        /// </summary>
        public static readonly string Task_NullStartDate
            = "E0431031";
        /// <summary>
        /// 开始-小时不能为空
        /// </summary>
        public static readonly string Task_NullStartHour
            = "E0431032";
        /// <summary>
        /// 开始-分钟不能为空
        /// </summary>
        public static readonly string Task_NullStartTime
            = "E0431033";
        /// <summary>
        /// 结束日期不能为空
        /// </summary>
        public static readonly string Task_NullEndDate
            = "E0431034";
        /// <summary>
        /// 开始日期晚于结束日期
        /// </summary>
        public static readonly string Task_StartThanEndDate
            = "E0431035";
        /// <summary>
        /// No documentation comment; this key ends the E0431 series at 036, so the next unused
        /// value in the series is E0431037.
        /// </summary>
        public static readonly string CustomProtocolsTool_FilePathIsNull = "E0431036";
    }

    /// <summary>
    /// Mixes three value schemes: main menu keys whose value repeats the field name, coded E0421
    /// values, and task names stored as plain words. Each field here has one entry in
    /// InterfaceDefaultLanguage.DefaultLanguage. A field added without a matching Add has no
    /// default text. A field whose value equals any existing key makes the static constructor
    /// throw.
    /// </summary>
    static class InterfaceMessageKeys
    {
        /// <summary>
        /// The value is the field name spelled exactly, so a lookup with the literal string and a
        /// lookup through this field reach the same entry only while the two spellings agree.
        /// </summary>
        public static readonly string Interface_Main_MenuMaintenanc
            = "Interface_Main_MenuMaintenanc";
        public static readonly string Interface_Main_MenuJobStatus
            = "Interface_Main_MenuJobStatus";
        public static readonly string Interface_Main_MenuTaskQueue
            = "Interface_Main_MenuTaskQueue";
        /// <summary>
        /// Declared here among the menu keys, but only its value decides its entry; field order in
        /// this class has no effect on the dictionary.
        /// </summary>
        public static readonly string Interface_Main_ManualDispense
            = "Interface_Main_ManualDispense";
        public static readonly string Interface_Main_ExternalTools
            = "Interface_Main_ExternalTools";
        public static readonly string Interface_Main_Help
           = "Interface_Main_Help";
        public static readonly string Interface_Main_MenuSystemSetting
            = "Interface_Main_MenuSystemSetting";
        public static readonly string Interface_Main_MenuDataManager
            = "Interface_Main_MenuDataManager";
        /// <summary>
        /// 数据备份
        /// </summary>
        public static readonly string Interface_Main_MenuDataBackup
            = "Interface_Main_MenuDataBackup";
        /// <summary>
        /// 数据恢复
        /// </summary>
        public static readonly string Interface_Main_MenuDataRestore
            = "Interface_Main_MenuDataRestore";
        public static readonly string Interface_Main_MenuPasswordManager
            = "Interface_Main_MenuPasswordManager";
        public static readonly string Interface_Main_MenuLogOn
            = "Interface_Main_MenuLogOn";
        public static readonly string Interface_Main_MenuLogout
            = "Interface_Main_MenuLogout";
        public static readonly string Interface_Main_MenuAbout
            = "Interface_Main_MenuAbout";
        public static readonly string Interface_Main_MenuExit
            = "Interface_Main_MenuExit";
        
        /// <summary>
        /// Last name-valued key; the coded keys that follow start at E0421001.
        /// </summary>
        public static readonly string Interface_Main_TaskManager
           = "Interface_Main_TaskManager";

        /// <summary>
        /// 登入成功
        /// </summary>
        public static readonly string AuthManager_ChangePassword_Succeed
            = "E0421001";
        /// <summary>
        /// 登入失败
        /// </summary>
        public static readonly string AuthManager_ChangePassword_Failed
            = "E0421002";
        /// <summary>
        /// 修改成功
        /// </summary>
        public static readonly string Common_Edit_Succeed
            = "E0421003";
        /// <summary>
        /// 修改失败
        /// </summary>
        public static readonly string Common_Edit_Failed
            = "E0421006";
        /// <summary>
        /// 新增失败
        /// </summary>
        public static readonly string Common_Creat_Failed
            = "E0421007";
        /// <summary>
        /// 删除失败
        /// </summary>
        public static readonly string Common_Delete_Failed
            = "E0421008";
        /// <summary>
        /// 确认删除？
        /// </summary>
        public static readonly string ToolsSetting_IsDelete
            = "E0421009";
        /// <summary>
        /// 导入成功
        /// </summary>
        public static readonly string DataManager_Import_Succeed
            = "E0421010";
        /// <summary>
        /// 开始初始化驱动句柄...
        /// </summary>
        public static readonly string MainWindow_StartInitDriver
            = "E0421011";
        /// <summary>
        /// 开始初始化通讯管道...
        /// </summary>
        public static readonly string MainWindow_StartInitLink
            = "E0421012";
        /// <summary>
        /// 确认退出吗？
        /// </summary>
        public static readonly string MainWindow_Quit
            = "E0421013";
        /// <summary>
        /// 软件初始化完成。
        /// </summary>
        public static readonly string MainWindow_Initialization_Succeed
            = "E0421014";
        /// <summary>
        /// 开始监听出错。
        /// </summary>
        public static readonly string MainWindow_Listening_Failed
            = "E0421015";
        /// <summary>
        /// 请先关闭{0}后再运行上色神探。
        /// </summary>
        public static readonly string MainWindow_MutexSofts_Failed
            = "E0421016";
        /// <summary>
        /// 文件不存在
        /// </summary>
        public static readonly string MainWindow_File_IsNotExist
            = "E0421017";
        /// <summary>
        /// 开始初始化参数
        /// </summary>
        public static readonly string MainWindow_StartInitConfigs
            = "E0421018";
        /// <summary>
        /// 提示：
        /// </summary>
        public static readonly string Main_Show_Information
            = "E0421020";
        /// <summary>
        /// 警告：
        /// </summary>
        public static readonly string Main_Show_Warning
            = "E0421021";
        /// <summary>
        /// 错误：
        /// </summary>
        public static readonly string Main_Show_Error
            = "E0421022";
        /// <summary>
        /// 询问：
        /// </summary>
        public static readonly string Main_Show_Question
            = "E0421023";
        /// <summary>
        /// 导入色浆失败
        /// </summary>
        public static readonly string ImportColorantsFail
            = "E0421024";
        /// <summary>
        /// 启动此工具将退出当前软件。是否继续？
        /// </summary>
        public static readonly string MainWindow_NeedCloseSoftware
           = "E0421026";
        /// <summary>
        /// 标题
        /// </summary>
        public static readonly string MaintenanceWindow_Title
           = "E0421027";
        /// <summary>
        /// 标题
        /// </summary>
        public static readonly string WorkStatusWindow_Title
           = "E0421028";
        /// <summary>
        /// No documentation comment; its value E0421029 maps to the English text "Open ExtTool
        /// Failed" in InterfaceDefaultLanguage.
        /// </summary>
        public static readonly string MainWindow_OpenExtTool_Fail
            = "E0421029";
        /// <summary>
        /// 打印完成，配方名称{0}，配方编号{1}，执行{2}次。
        /// </summary>
        public static readonly string MainWindow_DispenserDone
          = "E0421030";
        /// <summary>
        /// 软件运行模式已更改，软件需要重新启动！
        /// </summary>
        public static readonly string SystemSetting_RestartSoftware
        = "E0421031";
        /// <summary>
        /// 导入文件无色浆信息
        /// </summary>
        public static readonly string ImportColorantsFail_NoColorants  
        = "E0421032";
        /// <summary>
        /// 导入文件第{0}行数据异常
        /// </summary>
        public static readonly string ImportColorantsFail_ColorantsNumber  
        = "E0421033";
        /// <summary>
        /// 是否清空队列？
        /// </summary>
        public static readonly string FormulaQueue_ClearFormula  
        = "E0421034";
        /// <summary>
        /// 未选中任何配方！
        /// </summary>
        public static readonly string FormulaQueue_UnselectedRows  
        = "E0421035";
        /// <summary>
        /// 配方队列无可执行配方！
        /// </summary>
        public static readonly string FormulaQueue_NoDataInTheQueue  
        = "E0421036";
        /// <summary>
        /// 请输入至少一个色浆的 CST 值大于 0。
        /// </summary>
        public static readonly string ManualFormula_InputLeastOneColorVolume  
        = "E0421037";
        /// <summary>
        /// 手动调色异常
        /// </summary>
        public static readonly string ManualFormula_ManualDispensingError  
        = "E0421038";
        /// <summary>
        /// C盘空间不足，软件无法正常运行。
        /// </summary>
        public static readonly string MainWindow_DiskspaceInsufficient
             = "E0421039";
        /// <summary>
        /// 文件被占用或文件已损坏
        /// </summary>
        public static readonly string ImportColorantsFail_FileBeingOccupiedOrFileCorruption
            = "E0421040";
        /// <summary>
        /// 新的配方添加！
        /// </summary>
        public static readonly string ManualFormula_NextFormula
            = "E0421041";
        /// <summary>
        /// 配方执行UDCP数据进度如下！
        /// </summary>
        public static readonly string UDCP_ProgressShow
            = "E0421042";
        /// <summary>
        /// 数据备份成功
        /// </summary>
        public static readonly string DataBackupWindow_BackupSucceed
            = "E0421043";
        /// <summary>
        /// 数据备份失败
        /// </summary>
        public static readonly string DataBackupWindow_BackupFiled
            = "E0421044";
        /// <summary>
        /// 数据恢复成功
        /// </summary>
        public static readonly string DataRestore_RestoreSucceed
            = "E0421045";
        /// <summary>
        /// 数据恢复失败
        /// </summary>
        public static readonly string DataRestore_RestoreFailed
            = "E0421046";
        /// <summary>
        /// 软件需用管理员权限打开。
        /// </summary>
        public static readonly string MainWindow_Admin
            = "E0421047";
        /// <summary>
        /// 存在相同的配置名称，请重新选择！
        /// </summary>
        public static readonly string CustomProtrolsSetting_ExistingKey
            = "E0421048";
        /// <summary>
        /// 该配方队列或修改配方功能在运行中,不能同时打开！
        /// </summary>
        public static readonly string SoftSetting_AllExisting
           = "E0421049";
        /// <summary>
        /// 配方无配方色浆或色浆量为0！
        /// </summary>
        public static readonly string AnalysisErrorCode_NoneColorants
            = "E0421050";
        /// <summary>
        /// 解析配方失败！
        /// </summary>
        public static readonly string AnalysisErrorCode_AnalysisError
            = "E0421051";
        /// <summary>
        /// 配方色浆量过大！
        /// </summary>
        public static readonly string AnalysisErrorCode_ColorantsAmountTooMuch
            = "E0421052";
        /// <summary>
        /// 当前调色任务不存在自动添加色浆，请增加以下手动调色剂量后提交！
        /// </summary>
        public static readonly string ManualMixColorant_NoAutoDispensing
            = "E0421053";
        /// <summary>
        /// 当前调色任务存在需要手动添加的色浆，请手动添加如下色浆后提交！
        /// </summary>
        public static readonly string ManualMixColorant_ManualDispensing
            = "E0421054";
        /// <summary>
        /// 回推液体的任务名称
        /// </summary>
        public static readonly string Task_AddBackFlowJob
            = "AddBackFlowJob";
        /// <summary>
        /// 搅拌的任务名称
        /// </summary>
        public static readonly string Task_AddAgitateJob
            = "AddAgitateJob";
        /// <summary>
        /// 清管路的任务名称
        /// </summary>
        public static readonly string Task_AddAllPurgeJob
            = "AddAllPurgeJob";
        /// <summary>
        /// 任务提示
        /// </summary>
        public static readonly string Task_Prompt
            = "Prompt";
        /// <summary>
        /// 排内部空气任务的任务名称
        /// </summary>
        public static readonly string Task_InnerExhaustAir
            = "InnerExhaustAir";
        /// <summary>
        /// 外部排空气任务的任务名称
        /// </summary>
        public static readonly string Task_ExhaustAir
            = "ExhaustAir";
        /// <summary>
        /// 系统开时执行任务的任务名称
        /// </summary>
        public static readonly string Task_OnSystemRun
            = "OnSystemRun";
        /// <summary>
        /// 用户登入时执行一次性任务的任务名称
        /// </summary>
        public static readonly string Task_OnSystemLogon
            = "OnSystemLogon";
        /// <summary>
        /// 一次性任务的任务名称
        /// </summary>
        public static readonly string Task_OnRunOnce
            = "OnRunOnce";
        /// <summary>
        /// 每日任务的任务名称
        /// </summary>
        public static readonly string Task_OnRunDaily
            = "OnRunDaily";
        /// <summary>
        /// 每月任务的任务名称
        /// </summary>
        public static readonly string Task_OnRunMonthly
            = "OnRunMonthly";
        /// <summary>
        /// 每周任务的任务名称
        /// </summary>
        public static readonly string Task_OnRunWeekly
           = "OnRunWeekly";
        /// <summary>
        /// 启用失败
        /// </summary>
        public static readonly string Task_Enabled 
            = "E0421055";
        /// <summary>
        /// 配方中存在软件不存在的色浆单位,导入失败！
        /// </summary>
        public static readonly string AnalysisErrorCode_ColorantsUnitNotContains  
            = "E0421069";
        /// <summary>
        /// 导入自定义协议工具将退出当前软件。是否继续？
        /// </summary>
        public static readonly string CustomProtocolsTool_IsCloseSoftWare  
            = "E0421056";
        /// <summary>
        /// 第一步：加载文件
        /// </summary>
        public static readonly string CustomProtocolsTool_Firststep  
            = "E0421057";
        /// <summary>
        /// 第二步：设置模版信息
        /// </summary>
        public static readonly string CustomProtocolsTool_Secondstep  
            = "E0421058";
        /// <summary>
        /// 第三步：测试提取信息
        /// </summary>
        public static readonly string CustomProtocolsTool_Thirdstep  
            = "E0421059";
        /// <summary>
        /// 下一步
        /// </summary>
        public static readonly string CustomProtocolsTool_BtnNext  
            = "E0421060";
        /// <summary>
        /// 完成
        /// </summary>
        public static readonly string CustomProtocolsTool_BtnEnd  
            = "E0421061";
        /// <summary>
        /// 当前的协议索引类型：INI
        /// </summary>
        public static readonly string CustomProtocolsTool_CustomTypeINI  
            = "E0421062";
        /// <summary>
        /// 当前的协议索引类型：TXT
        /// </summary>
        public static readonly string CustomProtocolsTool_CustomTypeTXT  
            = "E0421063";
        /// <summary>
        /// 当前的协议索引类型：EXCEL
        /// </summary>
        public static readonly string CustomProtocolsTool_CustomTypeEXCEL  
            = "E0421064";
        /// <summary>
        /// 当前的协议索引类型：CSV
        /// </summary>
        public static readonly string CustomProtocolsTool_CustomTypeCSV  
            = "E0421065";
        /// <summary>
        /// 当前的协议索引类型：XML
        /// </summary>
        public static readonly string CustomProtocolsTool_CustomTypeXML  
            = "E0421066";
        /// <summary>
        /// 未获取到Sheet表格
        /// </summary>
        public static readonly string CustomProtocolsTool_CustomTypeExcelNoSheet  
            = "E0421067";
        /// <summary>
        /// Excel协议文件加载失败
        /// </summary>
        public static readonly string CustomProtocolsTool_CustomTypeLoadExcelFailed
            = "E0421068";

    }

    /// <summary>
    /// Coded keys in the V0200 series; their documentation describes messages with placeholders
    /// such as {0} and {1}. InitDefaultLanguge adds none of these values, so DefaultLanguage as
    /// filled there has no text for them, and its indexer would throw KeyNotFoundException for any
    /// of them.
    /// </summary>
    static class DriverValidKeys
    {
        /// <summary>
        /// 在COM口没有找到{0}-{1}的色浆桶
        /// </summary>
        public static readonly string ComponentIdNoFindCanister = "V0200100";
        /// <summary>
        /// {0}出泵{1}的分配量大于最大排量
        /// </summary>
        public static readonly string DispenserAmountExceedMaxLevel = "V0200102";
        /// <summary>
        /// {0}出泵{1}的分配量大于色桶当前剩余液量
        /// </summary>
        public static readonly string DispenserAmountExceedCurrentLevl = "V0200103";
        /// <summary>
        /// 请清洗{0}-{1}的色桶
        /// </summary>
        public static readonly string CanisterNoClean = "V0200105";
        /// <summary>
        /// 在COM口没有匹配到色桶
        /// </summary>
        public static readonly string NoCanister = "V0200106";
        /// <summary>
        /// {0}出泵{1}的多加量大于色桶装载量
        /// </summary>
        public static readonly string MultiFillMore = "V0200109";
        /// <summary>
        /// {0}出泵{1}的分配量小于警告值
        /// </summary>
        public static readonly string LowerThanWarn = "V0200111";
        /// <summary>
        /// No documentation comment; the value sits between V0200111 and V0200114 in a series that,
        /// like the rest of this class, is not consecutive.
        /// </summary>
        public static readonly string DispenserNotInit = "V0200113";
        /// <summary>
        /// {0}打印量低于最小打印量
        /// </summary>
        public static readonly string BelowMinimumVolume = "V0200114";
        /// <summary>
        /// 加色量大于色桶最大容量，请卸载色桶清洗后继续加色
        /// </summary>
        public static readonly string BiggerThanCanMaxCapacity = "V0200116";
        /// <summary>
        /// 加色量大于秤最大载重
        /// </summary>
        public static readonly string BiggerThanScalMaxWeight = "V0200117";
        /// <summary>
        /// {0}出泵{1}的多加量小于量少警告值
        /// </summary>
        public static readonly string MultiFillLess = "V0200121";
        /// <summary>
        /// 执行清泵计算量会超过桶的最大可清泵允许量
        /// </summary>
        public static readonly string PurgeAmountExceedAllowLevel = "V0200122";
        /// <summary>
        /// 管路色桶中没有色浆数据
        /// </summary>
        public static readonly string CanisterColorantNull = "V0200125";
        /// <summary>
        /// {0}执行量低于该桶最低起始分配量
        /// </summary>
        public static readonly string BeyondMinVolume = "V0200126";
        /// <summary>
        /// 色桶中色浆液量足够不需要加色
        /// </summary>
        public static readonly string CurrentLevlEnough = "V0200127";
        /// <summary>
        /// 加色量大于库存量
        /// </summary>
        public static readonly string FillMoreThanStock = "V0200128";
        /// <summary>
        /// 色桶没有配方色浆
        /// </summary>
        public static readonly string ColorIngredientNull = "V0200129";
        /// <summary>
        /// {0}执行量（PD_ower）低于该桶最低起始分配量
        /// </summary>
        public static readonly string BeyondMinVolume1 = "V0200130";
    }


    /// <summary>
    /// Coded keys in V0300, V0302, V0303 and V0304 groups. The declaration order does not follow
    /// the codes: the V0302 keys appear after the V0303 keys. None of these values is registered in
    /// InterfaceDefaultLanguage.
    /// </summary>
    static class DACCValidKeys
    {
        /// <summary>
        /// 用户名或密码错误
        /// </summary>
        public static readonly string SelectUser = "V0300002";
        /// <summary>
        /// No documentation comment; it has its own code, V0300003, separate from SelectUser's
        /// V0300002, whose documentation covers both user name and password errors.
        /// </summary>
        public static readonly string PwdError = "V0300003";
        /// <summary>
        /// No documentation comment; no key here uses V0300004, so this value follows PwdError with
        /// a gap.
        /// </summary>
        public static readonly string DriverCanNotModifyParams = "V0300005";
        /// <summary>
        /// 文件不存在
        /// </summary>
        public static readonly string Public_File_IsNotExist = "V0300006";
        /// <summary>
        /// 软件已启动请勿重复启动！
        /// </summary>
        public static readonly string Soft_Mutex_Service = "V0300007";

        /// <summary>
        /// 配色方案名称不得为空
        /// </summary>
        public static readonly string CalibratNameIsNull = "V0303001";
        /// <summary>
        /// 配色方案已存在
        /// </summary>
        public static readonly string CalibratNameRepeat = "V0303002";
        /// <summary>
        /// 校准点数重复
        /// </summary>
        public static readonly string CalibratDataRepeat = "V0303003";
        /// <summary>
        /// “导出目标文件夹已存在”
        /// </summary>
        public static readonly string TargetDirExist = "V0303011";
        /// <summary>
        /// No documentation comment; V0303017 lies between TargetDirExist, V0303011, and
        /// SpeedCanNotNull, V0303018, in a series with gaps.
        /// </summary>
        public static readonly string StepMustGreatZero = "V0303017";
        /// <summary>
        /// 上色速度不能为空
        /// </summary>
        public static readonly string SpeedCanNotNull = "V0303018";
        /// <summary>
        /// 单色调色点数不能为空
        /// </summary>
        public static readonly string DispenserListNUll = "V0303021";
        /// <summary>
        /// 至少选中一个桶加液桶加水桶
        /// </summary>
        public static readonly string SelectDispenserAtLeast = "V0303022";
        /// <summary>
        /// 请先维护配色方案
        /// </summary>
        public static readonly string CalibratSchemeNull = "V0303023";
        /// <summary>
        /// 采集仪器原始型号不能为空
        /// </summary>
        public static readonly string DispenserModelCanNotNull = "V0303024";
        /// <summary>
        /// 色浆要求个数不能为空
        /// </summary>
        public static readonly string CanisterNumCanNotNull = "V0303025";
        /// <summary>
        /// “修改配色名称不能为空.”
        /// </summary>
        public static readonly string DispenserNameCanNotNull = "V0303030";
        /// <summary>
        /// 根据源方案复制数据失败！
        /// </summary>
        public static readonly string ValidCopyDalDataFaild = "V0303034";
        /// <summary>
        /// 源方案参数不存在，请重新选择
        /// </summary>
        public static readonly string CalibratSchemeNotExist = "V0303035";
        /// <summary>
        /// 校准点数量超出允许范围({2}-{3})
        /// </summary>
        public static readonly string CalPointOutOfRange = "V0303036";
        /// <summary>
        /// 校准度超出允许范围({0}-{1})
        /// </summary>
        public static readonly string CalDegreeOutOfRange = "V0303037";
        /// <summary>
        /// 极限浓度校准点数量超出允许范围（{2}-{3}）
        /// </summary>
        public static readonly string MaxCalPointIsTooSmall = "V0303038";
        /// <summary>
        /// 灌装组合中的色浆不能为空
        /// </summary>
        public static readonly string ColorantGrouping_ColorantEmpty = "V0303039";
        /// <summary>
        /// 该灌装组合中的色浆已存在
        /// </summary>
        public static readonly string ColorantGrouping_GroupCodeExist = "V0303040";
        /// <summary>
        /// 存在常用量*多加量值大于色浆桶最大容量
        /// </summary>
        public static readonly string CheckCanisterCapacityFail = "V0303041";

        /// <summary>
        /// 共xxx灌装组合明细(xxx显示) 已完成匹配，存在匹配失败数据共xxx组(xxx显示) 请确认在进行下一步操作
        /// </summary>
        public static readonly string CannotExport = "V0302001";

        /// <summary>
        /// 采集仪器原始重量不能为空
        /// </summary>
        public static readonly string ScaleWeightCanNotNull = "V0302002";
        /// <summary>
        /// 无校准数据时DUT不能保存数据
        /// </summary>
        public static readonly string CanNotSaveDutToNoCalibratData = "V0302003";
        /// <summary>
        /// 色浆不能为空
        /// </summary>
        public static readonly string ColorantCanNotNull = "V0302004";
        /// <summary>
        /// No documentation comment; its value V0302005 falls between ColorantCanNotNull, V0302004,
        /// and ChechDataStepAmount, V0302006, so the V0302001 to V0302008 run has no gap.
        /// </summary>
        public static readonly string ChechDataAmountMustGreatZero = "V0302005";
        /// <summary>
        /// 步数必须大于1
        /// </summary>
        public static readonly string ChechDataStepAmount = "V0302006";
        /// <summary>
        /// 校准次数必须大于零.
        /// </summary>
        public static readonly string ChechDataCountMustGreatOne = "V0302007";
        /// <summary>
        /// 灌装个数为 n 的组合中校准仪器的泵马达规格相同时，校准速度、运行步数与正式速度、运行步数不能均为空
        /// </summary>
        public static readonly string MultiCalibrate_CheckGroupPumpType = "V0302008";
        /// <summary>
        /// 慢加速度不能为空
        /// </summary>
        public static readonly string UpSpeedCanNotNull = "V0304001";
        /// <summary>
        /// 慢退速度不能为空
        /// </summary>
        public static readonly string DownSpeedCanNotNull = "V0304002";
        /// <summary>
        /// 慢加步数不能为空
        /// </summary>
        public static readonly string UpStepCanNotNull = "V0304003";
        /// <summary>
        /// 慢退步数不能为空
        /// </summary>
        public static readonly string DownStepCanNotNull = "V0304004";
        /// <summary>
        /// Last key of this class; its name matches the ending of the message key
        /// ManualFormula_InputLeastOneColorVolume, but its value V0304006 is different and has no
        /// default text. No key here uses V0304005.
        /// </summary>
        public static readonly string InputLeastOneColorVolume = "V0304006";


    }
}
