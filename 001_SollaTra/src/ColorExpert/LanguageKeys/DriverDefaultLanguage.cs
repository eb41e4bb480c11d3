/*
 * Builds one process-wide lookup from text keys to English display strings for dispenser prompts,
 * validation messages, device error messages and interface labels. The static constructor creates
 * the dictionary and then fills it with one call to InitDefaultLanguge, so the table is complete
 * the first time any code touches DefaultLanguage. Keys come from three key classes
 * (DriverMessageKeys, DriverValidKeys and DriverExceptionKeys) and all go into one dictionary, so
 * their values must be distinct across all three. Some texts carry a {0} placeholder for a single
 * value, such as a dispenser number, colorant or count, which the caller fills in.
 */
using System.Collections.Generic;

namespace SollaTra.ColorExpert.LanguageKeys
{
    /// <summary>
    /// Static holder with no instance state. Being internal, only code in the same assembly can
    /// read the table.
    /// </summary>
    internal static class DriverDefaultLanguage
    {
        /// <summary>
        /// Public, static and not readonly, so any code in the assembly can reassign the field or
        /// add, change and remove entries after initialization, and later lookups see those
        /// changes. Lookups use the default string comparer, so keys match ordinally and
        /// case-sensitively. Indexing with a key not added here throws KeyNotFoundException, while
        /// TryGetValue returns false.
        /// </summary>
        public static Dictionary<string, string> DefaultLanguage;

        /// <summary>
        /// The runtime runs this once, before the first access to DefaultLanguage, and lets only
        /// one thread run it. If it throws, for example on a duplicate key, the type stays unusable
        /// and every later access throws TypeInitializationException.
        /// </summary>
        static DriverDefaultLanguage()
        {
            // Must come before the fill call. InitDefaultLanguge adds entries through this field,
            // and if the field were still null the first Add would throw NullReferenceException.
            DefaultLanguage = new Dictionary<string, string>();
            InitDefaultLanguge();
        }

        /// <summary>
        /// Adds one entry per line with Dictionary.Add, which throws ArgumentException for a key
        /// already present and ArgumentNullException for a null key. Each key constant used here
        /// must therefore be non-null and appear once, and new text for an existing key has to
        /// replace the old line rather than sit beside it. Values may repeat freely, and the order
        /// of the calls has no effect on lookups.
        /// </summary>
        private static void InitDefaultLanguge()
        {
            // Texts for DriverMessageKeys start here: operator instructions and questions shown
            // around jobs. Texts are stored exactly as written; nothing here trims or formats
            // them.
            DefaultLanguage.Add(DriverMessageKeys.PleasePutCan, "Please put paint can");
            DefaultLanguage.Add(DriverMessageKeys.MoveGoCan, "Remove paint can");
            // A combined prompt. PleaseOnlyCloseDoor, further down, holds only the door half.
            DefaultLanguage.Add(DriverMessageKeys.PleaseCloseDoor, "Please put paint can and close the front door.");
            DefaultLanguage.Add(DriverMessageKeys.ContinueDispenseing, "Click 'Continue' after the laser is in location.");
            DefaultLanguage.Add(DriverMessageKeys.SelectCanister, "Please select a canister.");
            DefaultLanguage.Add(DriverMessageKeys.JobIsExcuting, "Job is being executed.");
            DefaultLanguage.Add(DriverMessageKeys.ForwardJobIsExcuting, "Forward job is being executed.");
            DefaultLanguage.Add(DriverMessageKeys.NextJobIsExcuting, "Next job is being executed.");
            DefaultLanguage.Add(DriverMessageKeys.SelectDispenser, "Please select a dispenser.");
            DefaultLanguage.Add(DriverMessageKeys.ConnectPortFault, "Connect the dispenser failed, please check.");
            // A template with one placeholder. Passed to string.Format with 2 as the argument, it
            // yields 'Dispenser 2 need maintenance.' Formatted with no argument, string.Format
            // throws FormatException because nothing fills index 0.
            DefaultLanguage.Add(DriverMessageKeys.NeedMaintenance, "Dispenser {0} need maintenance.");
            DefaultLanguage.Add(DriverMessageKeys.CleanNozzle, "Please clean the nozzle of canister {0}.");
            DefaultLanguage.Add(DriverMessageKeys.TurnOnPower, "Turn on power,please abort current job.");
            // A yes/no question rather than an instruction. As in NeedMaintenance, {0} stands for
            // the dispenser.
            DefaultLanguage.Add(DriverMessageKeys.NeedSmartPurge, "Would you like to perform a Smart purge on dispenser {0}?");
            DefaultLanguage.Add(DriverMessageKeys.ProdName, "Product Name");
            DefaultLanguage.Add(DriverMessageKeys.ColorName, "Formula Code");
            DefaultLanguage.Add(DriverMessageKeys.BaseName, "Base Name");
            DefaultLanguage.Add(DriverMessageKeys.CanSize, "Can Size");
            DefaultLanguage.Add(DriverMessageKeys.HumidorCleanNozzle, "Please clean the nozzle,click OK to close the humidor.");
            // The escaped quotes put literal double quotes around Abort in the stored text.
            DefaultLanguage.Add(DriverMessageKeys.UsbConnected, "Connected the usb serialport,click \"Abort\" to abort the exceuting job.");
            DefaultLanguage.Add(DriverMessageKeys.ManualClearScale, "Please clear the scale manually.");
            // The \r\n puts a carriage return and line feed before the placeholder, so the value
            // inserted at {0} starts on its own line.
            DefaultLanguage.Add(DriverMessageKeys.IsOutputBasePaint, "Do you want to output the base patins:\r\n{0}");
            DefaultLanguage.Add(DriverMessageKeys.CleanBrush, "Please check and clean the cleaning box!");
            DefaultLanguage.Add(DriverMessageKeys.ReplaceSolution, "Please replace the cleaning solution.");
            DefaultLanguage.Add(DriverMessageKeys.PleaseCleanBS, "Please check and clean the drip box!");
            // Here {0} takes a count. With 3, the text reads 'It is detected that 3 left over
            // dispense jobs have not been executed.' followed by the question.
            DefaultLanguage.Add(DriverMessageKeys.CheckHasCacheJob, "It is detected that {0} left over dispense jobs have not been executed. Are you sure to continue?");
            DefaultLanguage.Add(DriverMessageKeys.DoneMaintenance, "After maintenance, click 'OK' button to continue dispensing.");
            DefaultLanguage.Add(DriverMessageKeys.PleasePutCanister, "Please put the {0} color paste barrel into the dispenser!");
            DefaultLanguage.Add(DriverMessageKeys.PrepareNextCanister, "The next bucket to be used is {0} color paste bucket, please prepare in advance!");
            // Job names: each value repeats the key's member name, except for the two humidor
            // entries below, which drop the Job suffix.
            DefaultLanguage.Add(DriverMessageKeys.DispenseJob, "DispenseJob");
            DefaultLanguage.Add(DriverMessageKeys.PurgeJob, "PurgeJob");
            DefaultLanguage.Add(DriverMessageKeys.PurgeAllJob, "PurgeAllJob");
            DefaultLanguage.Add(DriverMessageKeys.SmartPrugeJob, "SmartPrugeJob");
            DefaultLanguage.Add(DriverMessageKeys.CleanJob, "CleanJob");
            DefaultLanguage.Add(DriverMessageKeys.ExhaustAirJob, "ExhaustAirJob");
            DefaultLanguage.Add(DriverMessageKeys.BackflowJob, "BackflowJob");
            DefaultLanguage.Add(DriverMessageKeys.AddColorJob, "AddColorJob");
            DefaultLanguage.Add(DriverMessageKeys.OpenHumidorJob, "OpenHumidor");
            DefaultLanguage.Add(DriverMessageKeys.CloseHumidorJob, "CloseHumidor");
            DefaultLanguage.Add(DriverMessageKeys.PleaseCorrectValve, "Please correct the paint nozzle direction.");
            DefaultLanguage.Add(DriverMessageKeys.PleaseScanBarcode, "Please put on the basis of paint toning machine on the lifting platform, and scan code verification.");
            // Short headings for the canister sort and canister info captions, with no
            // placeholders.
            DefaultLanguage.Add(DriverMessageKeys.CanisterSort, "Canister Sort");
            DefaultLanguage.Add(DriverMessageKeys.SortCanisterPos, "Canister");
            DefaultLanguage.Add(DriverMessageKeys.SortColorant, "Colorant");
            DefaultLanguage.Add(DriverMessageKeys.SortAmount, "Amount");
            DefaultLanguage.Add(DriverMessageKeys.CanisterInfo, "Canister Info");
            DefaultLanguage.Add(DriverMessageKeys.ShowColorantCode, "Colorant Code");
            DefaultLanguage.Add(DriverMessageKeys.ShowColorantName, "Colorant Name");
            DefaultLanguage.Add(DriverMessageKeys.ShowColorantAmount, "Current level");
            DefaultLanguage.Add(DriverMessageKeys.ShowColorantPercent, "Percent");
            DefaultLanguage.Add(DriverMessageKeys.ClickMoreFunction, "Click for more Functions");
            DefaultLanguage.Add(DriverMessageKeys.ReStartDispenserMachine, "Hardware parameters of dispenser have been written. Please restart the dispenser!");
            DefaultLanguage.Add(DriverMessageKeys.ReadyToAddColorPaste, "The dispensing pump is ready, please take it out to add color masterbatch!");
            DefaultLanguage.Add(DriverMessageKeys.PleaseOnlyCloseDoor, "Then close the front door!");
            // Lists its numbered causes inline in one string, with no line breaks, unlike the \r\n
            // used in the base-paint question above.
            DefaultLanguage.Add(DriverMessageKeys.BeyondPossibleCauses, "Possible causes: 1. This bucket has been emptied; 2. This bucket needs to be emptied; 3. Deviation of paint outlet nozzle; 4. Abnormal weighing of electronic scale;");
            // Captions for message severities. The question kind maps to the text 'Ask', not
            // 'Question'.
            DefaultLanguage.Add(DriverMessageKeys.Main_Show_Error, "Error");
            DefaultLanguage.Add(DriverMessageKeys.Main_Show_FatalError, "FatalError");
            DefaultLanguage.Add(DriverMessageKeys.Main_Show_Warning, "Warning");
            DefaultLanguage.Add(DriverMessageKeys.Main_Show_Information, "Information");
            DefaultLanguage.Add(DriverMessageKeys.Main_Show_Question, "Ask");
            // Texts for DriverValidKeys start here: checks on amounts, levels and canister setup
            // that block or question a job. Most of these take one {0} argument.
            DefaultLanguage.Add(DriverValidKeys.ComponentIdNoFindCanister, "Colorant {0} can not find the assigned canister, can not dispense.");
            DefaultLanguage.Add(DriverValidKeys.DispenserAmountExceedMaxLevel, "Colorant {0} amount exceeds the current level in canister, can not dispense.");
            DefaultLanguage.Add(DriverValidKeys.DispenserAmountExceedCurrentLevl, "Colorant {0} amount exceed the current colorant level, can not dispense.");
            DefaultLanguage.Add(DriverValidKeys.CanisterNoClean, "No canister needs cleaning.");
            DefaultLanguage.Add(DriverValidKeys.NoCanister, "Can't find the canister.");
            // With 5 as the argument, this reads 'The colorant in NO.5 canister exceeds the
            // allowed maximum volume.'
            DefaultLanguage.Add(DriverValidKeys.MultiFillMore, "The colorant in NO.{0} canister exceeds the allowed maximum volume.");
            DefaultLanguage.Add(DriverValidKeys.MultiFillLess, "The colorant in NO.{0} canister is below the minimum volume.");
            DefaultLanguage.Add(DriverValidKeys.LowerThanWarn, "Existing volume in NO. {0} is lower than warning volume.");
            DefaultLanguage.Add(DriverValidKeys.DispenserNotInit, "The dispenser {0} unfinished initialization.");
            DefaultLanguage.Add(DriverValidKeys.BelowMinimumVolume, "The needed colorant volume is too small, can't outpour.");
            DefaultLanguage.Add(DriverValidKeys.BiggerThanCanMaxCapacity, "Bigger than the maximum capacity of the can,please empty the can.");
            DefaultLanguage.Add(DriverValidKeys.BiggerThanScalMaxWeight, "Bigger than the maximum weight of the electronic scale,please empty the can.");
            DefaultLanguage.Add(DriverValidKeys.PurgeAmountExceedAllowLevel, "Colorant {0} amount exceed the current allowable colorant level, can not purge.");
            DefaultLanguage.Add(DriverValidKeys.CanisterColorantNull, "Did not assign colorant to NO.{0} canister");
            DefaultLanguage.Add(DriverValidKeys.BeyondMinVolume, "The requested volume of {0} is greater than the minimum dispenseing volume.");
            DefaultLanguage.Add(DriverValidKeys.CurrentLevlEnough, "The paste {0} is insufficient, determined to add paste it?");
            DefaultLanguage.Add(DriverValidKeys.FillMoreThanStock, "Color paste [batch] {0} added more than its stock.");
            DefaultLanguage.Add(DriverValidKeys.ColorIngredientNull, "No colorant can be used for dispense. Please check it!");
            // The square brackets around {0} are literal text and stay in the output; only {0}
            // itself is a format item.
            DefaultLanguage.Add(DriverValidKeys.BeyondMinVolume1, "The injection amount of colorants [{0}] is smaller than the allowable minimum injection volume, it will be filtered out. Are you sure to continue color mixing?");
            // Texts for DriverExceptionKeys start here: first the numbered SCM error entries, then
            // named failures of operations, ports and the electronic scale.
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE01, "Unkonwn error");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE02, "Nozzle blocked.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE03, "Sensor for blocking alarm is in trouble.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE04, "This computer without permission to connect the color machine.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE05, "The paint barrel specified was not found. Please check the color paste barrel placed correctly.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE06, "Color machine scan code failed, please check.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE07, "The specified color paste barrel not placed in place, please re placed.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE08, "The lift platform sensor is abnormal or the tray is not placed on the bracket.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE09, "Bucket movement anomaly.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE10, "Bucket encoder detects abnormity.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE11, "Emergency stop button unreleased.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE12, "Top cover unclosed.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE13, "Barrel compression failure.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE14, "Anti gear exception.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE15, "Abnormal operation of slideway.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE16, "Temperature beyond the range, the dispenser can not work properly.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE17, "The temperature is lower than the warning temperature, may affect the accuracy of color matching, continue?");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE18, "1.Base can not placed;2.Base can wrongly positioned");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE19, "Color machine front door open.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE20, "The secondary tray moves abnormally. Please place it on the left conveyor belt and click the [Continue] button to continue working!");
            // One of the few numbered error texts with a placeholder, so formatting it needs one
            // argument, as the other {0} entries do.
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE22, "The color paste bucket is incorrect. Please put the {0} color paste bucket into the despenser!");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE23, "Abnormal communication connection between motherboard and display screen!");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE24, "The diameter of the cup is too large!");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE25, "SCM program authorization detection failed!");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE26, "The despenser is not started. Please press the start button to start the despenser!");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE31, "Valve sensor error, contact the technician.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE32, "Stepper motor sensor error, restart the dispenser.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE33, "Canister home position sensor problem, please check.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE34, "Canister position sensor problem, please check");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE35, "Turntable error, check it.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE36, "Canister coder error, check the turntable for any abnormal objects.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE37, "Sensor too far from the cylinder.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE38, "Pump pulled, reset it.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE39, "Turntable can't move ,valve or step motor are not in home position");
            // This text holds a typographic apostrophe, a non-ASCII character, so the source
            // file's encoding has to keep it for the stored string to come out as written.
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE40, "Turntable magnet doesn’t work, please check");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE41, "Left valve sensor error, contact the technician.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE42, "Cleaning motor fault.");
            // E43 and E44 map to the same text. Identical values under different keys are allowed;
            // only the keys must differ.
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE43, "Moisture box in trouble, check it.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE44, "Moisture box in trouble, check it.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE45, "Abnormal movement of lifting platform.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE46, "Please check the tool head is free of obstacles, and press the knife head button to restore the knife head.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE47, "Base paint bucket is too high.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE48, "Please check if the puncher cutter separated from the paint can completely.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE49, "Sponge rotating motor fault.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE50, "Sponge cleaning motor trouble.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE51, "Channel communication in trouble, check it.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE52, "Cleaning brush before and after motor fault.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE53, "Cleaning brush, upper and lower motor failure.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE61, "Channel backflow valve in trouble,check it.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE63, "Channel Rod head electromagnet in trouble,check it.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE64, "Back-flow motor in trouble, check it.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE65, "The channel is not exist or disabled.");
            DefaultLanguage.Add(DriverExceptionKeys.SCMErrorE71, "The colorant box motor link exception.");
            // Named operation failures, rather than numbered codes, begin here.
            DefaultLanguage.Add(DriverExceptionKeys.DispenseingError, "Dispenseing Exception");
            DefaultLanguage.Add(DriverExceptionKeys.PurgeError, "Purge Exception");
            DefaultLanguage.Add(DriverExceptionKeys.BackFlowError, "BackFlow Exception");
            DefaultLanguage.Add(DriverExceptionKeys.StartAgitationError, "StartAgitation Exception");
            DefaultLanguage.Add(DriverExceptionKeys.MoveToFillPosError, "MoveToFillPosError");
            DefaultLanguage.Add(DriverExceptionKeys.DispenserBusy, "Dispenser is Busy.");
            DefaultLanguage.Add(DriverExceptionKeys.DispenserInitError, "Init Dispenser Exception");
            DefaultLanguage.Add(DriverExceptionKeys.ExhaustError, "Exhausting Exception.");
            DefaultLanguage.Add(DriverExceptionKeys.DispenserParamError, "Read or Write dispenser params exception.");
            DefaultLanguage.Add(DriverExceptionKeys.DebugDispenserError, "Debug dispenser exception.");
            DefaultLanguage.Add(DriverExceptionKeys.CalibrationError, "Calibrat exception");
            DefaultLanguage.Add(DriverExceptionKeys.VerifyError, "Verify exception");
            // The port entries: the read key covers a timeout while waiting for feedback, and the
            // write key covers a failed send.
            DefaultLanguage.Add(DriverExceptionKeys.ReadPortError, "Waiting for dispenser feedback data timeout, please check whether communication is normal!");
            DefaultLanguage.Add(DriverExceptionKeys.WritePortError, "Failed to send instruction to dispenser, please check whether communication is normal!");
            DefaultLanguage.Add(DriverExceptionKeys.CmdCheckError, "Check serialport command exception");
            DefaultLanguage.Add(DriverExceptionKeys.BufferOverflowrError, "The buffer overflow exception.");
            DefaultLanguage.Add(DriverExceptionKeys.ShutDownError, "Shutdown Dispenser Error.");
            DefaultLanguage.Add(DriverExceptionKeys.OpenHumidorError, "Open humidor error.");
            DefaultLanguage.Add(DriverExceptionKeys.ValveDirectionError, "Out of the paint nozzle direction error.");
            DefaultLanguage.Add(DriverExceptionKeys.InitScaleFailed, "Electronic scale initialization failure.");
            // Most entries from here to the end close with a question about continuing, so they
            // read as prompts that need a yes or no. BeyondTolerance also takes one {0} argument.
            DefaultLanguage.Add(DriverExceptionKeys.BeyondTolerance, "The actual amount of {0} paste outjection exceeds the allowable error range, continue?");
            DefaultLanguage.Add(DriverExceptionKeys.DispenserModelMismatch, "The coloring machine that is configured does not match the type of the actual color mixer. Please reset it in the Service software.");
            // Bracketed words such as [continue] and [Abort] are literal text. A literal curly
            // brace added to any of these strings would have to be doubled as {{ or }} if the text
            // passes through string.Format.
            DefaultLanguage.Add(DriverExceptionKeys.ScaleZeroFailed, "Electronic scale zero failure! You can try to manually clear the zero, and then click [continue] button to continue job; Or click [Abort] button to abort job.");
            DefaultLanguage.Add(DriverExceptionKeys.ScaleWeightFailed, "Failed to get the electronic weighing reading. Do you ignore this error and continue job?");
            DefaultLanguage.Add(DriverExceptionKeys.ScaleRangeFailed, "The total toner of masterbatch exceeds the weighing range of electronic scale. Do you want to continue toner?");
            DefaultLanguage.Add(DriverExceptionKeys.SpillCheckingFailed, "It is estimated that the total injected volume may exceed the maximum capacity of the container, and there is a risk of overflow. Do you want to continue?");
            // The final entry. Once the method returns, the static constructor completes and
            // DefaultLanguage holds every entry added above.
            DefaultLanguage.Add(DriverExceptionKeys.ScaleReadingsError, "The weighing reading obtained from the electronic scale is abnormal. Do you want to ignore and continue job?");
        }
    }
}
