/*
 * Builds one shared lookup of English default texts, keyed by the string constants of the
 * DACCMessageKeys, DACCValidKeys and DACCExceptionKeys classes. The static constructor creates the
 * dictionary and fills it once, the first time the class is touched, so every reader sees the full
 * set from the start. Entries fall into three runs: status and prompt messages, validation
 * messages, and exception messages. Some texts carry a {0} slot that callers fill with
 * string.Format before showing them.
 */
using System.Collections.Generic;

namespace SollaTra.ColorExpert.LanguageKeys
{
    /// <summary>
    /// Static and internal, so the one table lives for the life of the application domain and can
    /// only be reached from inside this assembly. There is no way to reload it from here.
    /// </summary>
    internal static class DACCDefaultLanguage
    {
        /// <summary>
        /// The field is public and not readonly, so any code in the assembly can add, overwrite or
        /// remove entries, or swap in a new dictionary. The dictionary uses the default string
        /// comparer, which is ordinal and case-sensitive, so a key must match its constant exactly
        /// to be found.
        /// </summary>
        public static Dictionary<string, string> DefaultLanguage;
        /// <summary>
        /// The runtime runs a static constructor only once, before the first access to
        /// DefaultLanguage, and blocks other threads until it finishes. That is what guarantees the
        /// table is complete before anyone reads it.
        /// </summary>
        static DACCDefaultLanguage()
        {
            // The dictionary must exist before the fill method runs, because that method calls Add
            // on this field. If the two lines were swapped, the first Add would hit a null field
            // and throw.
            DefaultLanguage = new Dictionary<string, string>();
            InitDefaultLanguge();
        }
        /// <summary>
        /// Uses Add rather than the indexer, so a key that appears twice throws ArgumentException,
        /// and a null key throws ArgumentNullException. Because this runs inside the static
        /// constructor, either failure surfaces as a TypeInitializationException on every later
        /// access to the class. Any new key whose constant equals an existing one breaks the whole
        /// table rather than silently replacing the text.
        /// </summary>
        private static void InitDefaultLanguge()
        {
            // Message keys come first: on and off labels, yes and no, save results, confirmations
            // and progress lines shown while the dispenser runs a command.
            DefaultLanguage.Add(DACCMessageKeys.CanisterEnabled, "Enabled");
            DefaultLanguage.Add(DACCMessageKeys.CanisterDisabled, "Disabled");
            DefaultLanguage.Add(DACCMessageKeys.YesState, "Yes");
            DefaultLanguage.Add(DACCMessageKeys.NoState, "No");
            DefaultLanguage.Add(DACCMessageKeys.SaveSuccess, "Save the configuration successfully.");
            DefaultLanguage.Add(DACCMessageKeys.SaveFail, "Save the configuration failure.");
            DefaultLanguage.Add(DACCMessageKeys.InitPort, "Initializing the serial port...");
            DefaultLanguage.Add(DACCMessageKeys.DeleteData, "Are you sure you want to delete the option?");
            DefaultLanguage.Add(DACCMessageKeys.CalibratContinue, "Continue");
            DefaultLanguage.Add(DACCMessageKeys.CalibratSuspend, "Suspend");
            DefaultLanguage.Add(DACCMessageKeys.CalibratSelectChannelID, "Please select a channel.");
            DefaultLanguage.Add(DACCMessageKeys.CalibratSelectScheme, "Please select a calibration scheme.");
            DefaultLanguage.Add(DACCMessageKeys.ConnectScaleFail, "Connected to the electronic scale failure.");
            DefaultLanguage.Add(DACCMessageKeys.SelectSampleData, "Please select a data which is to be deleted.");
            DefaultLanguage.Add(DACCMessageKeys.CannotSaveCalibratData, "Program is not in the calibration status, can not save the calibration data.");
            DefaultLanguage.Add(DACCMessageKeys.SaveCalibratDataSuccess, "Save the calibration data successfully.");
            DefaultLanguage.Add(DACCMessageKeys.CalibratFinish, "All the point calibrat completed.");
            DefaultLanguage.Add(DACCMessageKeys.VerifyFinish, "All the point accuracy verification completed.");
            DefaultLanguage.Add(DACCMessageKeys.SelectDataFirst, "Pleast select a data firstly.");
            DefaultLanguage.Add(DACCMessageKeys.SelectDispenserFirst, "Pleast select a dispenser firstly.");
            DefaultLanguage.Add(DACCMessageKeys.CanNotDelDefaultDispenser, "Can't delete the default dispenser.");
            DefaultLanguage.Add(DACCMessageKeys.SelectCanisterFirst, "Pleast select a canister firstly.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserBackflow, "Dispenser is backflowing.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserPurgeAll, "Dispenser is purge all of canisters.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserPruge, "Dispenser is purge selected canister.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserInitStepMoto, "Dispenser is initlizing step moto.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserStepMotoAscend, "Step moto is ascending.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserStepMotoDescend, "Step moto is descending.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserInitValve, "Valve is initlizing.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserOpenValve, "Dispenser is opening valve.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserCloseValve, "Dispenser is closing valve.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserInitGrail, "Dispenser is initlizing grail.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserCanisterToPosition, "The grail is turning to a location.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserGrailCircumrotate, "The grail is turning round.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserInit, "Dispenser is initlizing.");
            DefaultLanguage.Add(DACCMessageKeys.ManualDispensing, "Dispenser is performing manual dispense task.");
            DefaultLanguage.Add(DACCMessageKeys.NewDispenserSuccess, "New dispenser successful.");
            DefaultLanguage.Add(DACCMessageKeys.NewDispenserFail, "New dispenser fail.");
            DefaultLanguage.Add(DACCMessageKeys.DACCLoadDispensers, "Loading dispenser informations...");
            DefaultLanguage.Add(DACCMessageKeys.DACCLoadColorant, "Loading colorant information...");
            // This text and several below (for example restoring correction data, discarding
            // changes and exiting the wizards) are phrased as questions. They are meant for
            // prompts that expect a yes or no answer, not for plain notices.
            DefaultLanguage.Add(DACCMessageKeys.DACCMultiCalibrate, "Is multi barrel simultaneous correction?");
            DefaultLanguage.Add(DACCMessageKeys.DACCTestScaleProgress, "The electronic scale is being tested. After a little wait...");
            DefaultLanguage.Add(DACCMessageKeys.DACCRestoreCalibrateDatas, "You are restoring the correction data to the old correction data. After restoration, the current correction data cannot be recovered. Do you want to continue?");
            DefaultLanguage.Add(DACCMessageKeys.DACCDatasIsNotSaved, "The configuration has been changed. Do you want to discard saving?");
            DefaultLanguage.Add(DACCMessageKeys.ExitNewDispenserWizard, "Exit the new wizard?");
            DefaultLanguage.Add(DACCMessageKeys.ReadDispenserParam, "Reading dispenser params...");
            DefaultLanguage.Add(DACCMessageKeys.WriteDispenserParam, "Writing dispenser params...");
            DefaultLanguage.Add(DACCMessageKeys.DispenserClean, "Dispenser is executing clean nozzle command.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserExhaustAir, "Dispenser is exhausting air.");
            DefaultLanguage.Add(DACCMessageKeys.RepairMode_Amount, "Repair by amount");
            DefaultLanguage.Add(DACCMessageKeys.RepairMode_Percent, "Repair by percent");
            DefaultLanguage.Add(DACCMessageKeys.RepairMode_Blend, "Repair by blend");
            DefaultLanguage.Add(DACCMessageKeys.RepairMode_Iterat, "Repair by iteration");
            DefaultLanguage.Add(DACCMessageKeys.RepairScene_Density, "Density unstable");
            DefaultLanguage.Add(DACCMessageKeys.RepairScene_Volume, "Volume unstable");
            DefaultLanguage.Add(DACCMessageKeys.RepairScene_AllInstable, "All unstable");
            DefaultLanguage.Add(DACCMessageKeys.MainPageName, "MainPageName");
            DefaultLanguage.Add(DACCMessageKeys.DispenserAddingColorPulp, "Dispenser is exceuting add color pulp.");
            DefaultLanguage.Add(DACCMessageKeys.DispenserOutpour, "Dispenser is outpouring color pulp.");
            DefaultLanguage.Add(DACCMessageKeys.ReStartDispenserMachine, "Please restart the dispenser.");
            DefaultLanguage.Add(DACCMessageKeys.ConnectFailToNextStep, "Connect test fail, can not go to next step.");
            DefaultLanguage.Add(DACCMessageKeys.ExitInstallWizard, "Exit the install wizard?");
            // The warning states the rule that closing the scale reading window directly treats
            // the scale value as 0. The text itself does not enforce this; it only tells the user
            // about it.
            DefaultLanguage.Add(DACCMessageKeys.CloseReadScaleDlg, "If close the window directly, the scale value will be processed as 0. Do you want to close it?");
            DefaultLanguage.Add(DACCMessageKeys.ClearTareManually, "Before click 'OK', please clear tare manually.");
            DefaultLanguage.Add(DACCMessageKeys.NoNeedClearTare, "There is no need to clear tare.");
            DefaultLanguage.Add(DACCMessageKeys.SetScaleParams, "Please set the parameters of the electronic scale.");
            DefaultLanguage.Add(DACCMessageKeys.ExitDACC, "Do you want to exit the application?");
            DefaultLanguage.Add(DACCMessageKeys.ImportColorantsFail, "Importing colorants failed");
            DefaultLanguage.Add(DACCMessageKeys.IsClearImportColorants, "Clear color pulp whether data into new data before the paste?");
            // These DGHT entries map to single words without spaces, unlike the sentence-style
            // texts above. Renaming one changes only what is shown, not the key used to look it
            // up.
            DefaultLanguage.Add(DACCMessageKeys.DGHT_RequestAmount, "RequestAmount");
            DefaultLanguage.Add(DACCMessageKeys.DGHT_StandardOffset, "StandardOffset");
            DefaultLanguage.Add(DACCMessageKeys.DGHT_Offset, "Offset");
            DefaultLanguage.Add(DACCMessageKeys.DGHT_StandardVariability, "StandardVariability");
            DefaultLanguage.Add(DACCMessageKeys.DGHT_Variability, "Variability");
            DefaultLanguage.Add(DACCMessageKeys.DGHT_Value, "Value");
            DefaultLanguage.Add(DACCMessageKeys.DGHT_Step, "Steps");
            DefaultLanguage.Add(DACCMessageKeys.ColorNotAssignMoreCan, "This dispenser does not support the distribution of a colorant onto multiple barrels.");
            // The DACCScaleTestProgress1 to 11 entries form a numbered sequence for the scale
            // test. They cover opening the port, reading the weight, and taring and zeroing. Here
            // {0} takes the port name: string.Format(text, "COM3") gives "Start to open the scale
            // communication serial port COM3......". If the text is shown without formatting, the
            // literal {0} appears.
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress1,"Start to open the scale communication serial port {0}......");
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress2, "Failed to open the scale communication serial port {0}!");
            // Here the slot holds a fault code. For example, formatting with 5 yields "Failed to
            // start the scale! Fault code: 5". Entries 6 and 9 use the same pattern.
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress3, "Failed to start the scale! Fault code: {0}");
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress4, "The operation of opening the communication serial port of the electronic scale passed the test!");
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress5, "Start testing the operation of reading the scale weight......");
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress6, "Failed to read the scale weight reading! Fault code: {0}");
            // Unlike the other "passed" lines, this one has a {0} slot, so a caller is expected to
            // pass an argument, such as the weight that was read.
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress7, "The operation of reading the weighing reading of the electronic scale passed the test! {0}");
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress8, "Start to test the peeling and zeroing operation of the electronic scale......");
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress9, "Scale peeling and zeroing operation failed! Fault code: {0}");
            // This is the only step in the sequence that asks the user to check the scale display
            // by eye rather than reporting a result.
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress10, "Please observe whether the scale display has been peeled and set to zero!");
            DefaultLanguage.Add(DACCMessageKeys.DACCScaleTestProgress11, "Test scale peeling and zero setting operation passed!");

            // Validation keys start here. They hold texts for input checks: empty lists, blank or
            // repeated names, and stepper motor speed and step fields left empty.
            DefaultLanguage.Add(DACCValidKeys.CannotExport, "There is no data in the list,can't export to the file.");
            DefaultLanguage.Add(DACCValidKeys.CalibratNameIsNull, "Calibrat scheme name can not be null.");
            DefaultLanguage.Add(DACCValidKeys.CalibratNameRepeat, "Calibrat scheme name is repeat.");
            DefaultLanguage.Add(DACCValidKeys.CalibratDataRepeat, "There is same calibrat point data in the scheme.");
            DefaultLanguage.Add(DACCValidKeys.UpSpeedCanNotNull, "The stepper moto's rate of rise can not be empty.");
            DefaultLanguage.Add(DACCValidKeys.DownSpeedCanNotNull, "The stepper moto's rate of descend can not be empty.");
            DefaultLanguage.Add(DACCValidKeys.UpStepCanNotNull, "The stepper moto's steps of rise can not be empty.");
            DefaultLanguage.Add(DACCValidKeys.DownStepCanNotNull, "The stepper moto's steps of descend can not be empty.");
            DefaultLanguage.Add(DACCValidKeys.TargetDirExist, "Target dirctory is exist.");
            DefaultLanguage.Add(DACCValidKeys.ScaleWeightCanNotNull, "Scale weight can not be empty.");
            DefaultLanguage.Add(DACCValidKeys.StepMustGreatZero, "Step must be greater than zero.");
            DefaultLanguage.Add(DACCValidKeys.SpeedCanNotNull, "Speed can not be empty.");

            // These continue the validation keys and cover dispenser, calibration scheme, colorant
            // and login checks. The blank line only groups entries; all of them go into the same
            // dictionary.
            DefaultLanguage.Add(DACCValidKeys.DispenserListNUll, "There is no data in dispenser list.");
            DefaultLanguage.Add(DACCValidKeys.SelectDispenserAtLeast, "Please select a dispenser data at least.");
            DefaultLanguage.Add(DACCValidKeys.CalibratSchemeNull, "There is no data in calibrat scheme list.");
            DefaultLanguage.Add(DACCValidKeys.DispenserModelCanNotNull, "The dispenser model can not be null.");
            DefaultLanguage.Add(DACCValidKeys.CanisterNumCanNotNull, "Please input dispenser canister number.");
            DefaultLanguage.Add(DACCValidKeys.InputLeastOneColorVolume, "Please input one volume at least.");
            DefaultLanguage.Add(DACCValidKeys.CanNotSaveDutToNoCalibratData, "There is no data in the list,can't save data.");
            DefaultLanguage.Add(DACCValidKeys.ColorantCanNotNull, "Colorant Code can not be empty.");
            DefaultLanguage.Add(DACCValidKeys.ChechDataAmountMustGreatZero, "Amount in the correction must be greater than 0.");
            // This states the rule that the amount for a big step must be larger than the amount
            // for a small step. The comparison itself is done by whichever check raises this key.
            DefaultLanguage.Add(DACCValidKeys.ChechDataStepAmount, "Amount for big step must be larger than amount for small step.");
            // This states that a new correction needs at least two calibration points, so a single
            // point is rejected.
            DefaultLanguage.Add(DACCValidKeys.ChechDataCountMustGreatOne, "A new correction, there should be at least two calibration points.");
            DefaultLanguage.Add(DACCValidKeys.MultiCalibrate_CheckGroupPumpType, "The current group of barrels used in different types of pumps, can not be multi-barrel simultaneous correction!");
            DefaultLanguage.Add(DACCValidKeys.SelectUser, "Please select a user.");
            DefaultLanguage.Add(DACCValidKeys.PwdError, "The password error,please input again.");
            DefaultLanguage.Add(DACCValidKeys.DriverCanNotModifyParams, "This color machine does not support the read and write machine parameter function.");
            DefaultLanguage.Add(DACCValidKeys.DispenserNameCanNotNull, "The dispenser name can not be null.");
            DefaultLanguage.Add(DACCValidKeys.ValidCopyDalDataFaild, "This bucket may contain multiple physical locations, not to support the replication of correction data.");
            DefaultLanguage.Add(DACCValidKeys.CalibratSchemeNotExist, "Correction scheme does not exist.");
            // The text spells out the range rule: an amount below 0 or above the maximum fails.
            // For example, with a maximum of 100, both -1 and 101 fail, and 0 and 100 pass.
            DefaultLanguage.Add(DACCValidKeys.CalPointOutOfRange, "Check correction failed:amount<0 or amount>maxamount.");
            // A degree of exactly 0 fails as well as negative values, because the test is
            // degree<=0.
            DefaultLanguage.Add(DACCValidKeys.CalDegreeOutOfRange, "Check correction failed:degree<=0.");
            // Unlike the other validation texts, this ends in a question, so it backs a
            // confirmation. The user may still choose to save the scheme.
            DefaultLanguage.Add(DACCValidKeys.MaxCalPointIsTooSmall, "The maximum correction point outjection amount is too small, can lead to problems such as buffer overflow, whether to save correction scheme?");
            DefaultLanguage.Add(DACCValidKeys.ColorantGrouping_ColorantEmpty, "The list of colorants in the group can not be empty. Please check!");
            DefaultLanguage.Add(DACCValidKeys.ColorantGrouping_GroupCodeExist, "Exist the same group code, please check!");
            DefaultLanguage.Add(DACCValidKeys.Public_File_IsNotExist, "File does not exist");
            // The {0} slot takes a name to show in the message. It must be filled with
            // string.Format before display.
            DefaultLanguage.Add(DACCValidKeys.Soft_Mutex_Service, "Please run Service after closing {0}."); //该软件不通用并行服务
            DefaultLanguage.Add(DACCValidKeys.CheckCanisterCapacityFail, "The related capacity parameter values of the following canisters are illegal, please check!");

            // Exception keys come last and hold texts for failures caught while the program runs,
            // not for input checks.
            DefaultLanguage.Add(DACCExceptionKeys.CloseScaleError, "CLose the scale error.");
            // Its wording is close to that of DACCValidKeys.ValidCopyDalDataFaild, but it is a
            // separate key with its own text. Changing one does not change the other.
            DefaultLanguage.Add(DACCExceptionKeys.CopyDalDataError, "Different types of pumps, not allowed to copy the correction data.");
        }

    }
}
