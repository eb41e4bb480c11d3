/*
 * Gathers the message keys used by the DACC screens into named read-only strings, grouped by
 * region for message boxes, debug labels, the main page, install, colorant import, calibration and
 * dispenser command dialogs. Most values are a letter and seven digits, but several groups use
 * plain words that match or nearly match their field names. The string value, not the field name,
 * is the key, so renaming a field leaves every lookup unchanged while editing a value changes what
 * is looked up. Being static readonly rather than const, these strings cannot serve as switch case
 * labels or attribute arguments.
 */
namespace SollaTra.ColorExpert.LanguageKeys{
	/// <summary>
	/// Message Keys For DACC
	/// Rule:[LanguageResourceType]Key+SevenNumberKey
	/// </summary>
	internal static class DACCMessageKeys{
		#region  I030000X-MessageBoxKeys(I0300001->I0300099)
		/// <summary>
		/// Message box keys in this region run upward from I0300001 with gaps, such as I0300005 and
		/// I0300006, which have no field here.
		/// </summary>
		public static readonly string SaveSuccess="I0300001";
		public static readonly string SaveFail="I0300002";
		public static readonly string InitPort="I0300003";
		public static readonly string DeleteData="I0300004";
 		public static readonly string SelectDataFirst="I0300007";
		public static readonly string DACCLoadDispensers="I0300016";
		public static readonly string ConnectFailToNextStep="I0300023";
		public static readonly string ExitDACC="I0300024";
		public static readonly string DACCLoadColorant="I0300025";
		public static readonly string DACCMultiCalibrate="I0300026";
		/// <summary>
		/// DACCTestScaleProgress is a separate key from the numbered DACCScaleTestProgress series
		/// below, though the two names share their words.
		/// </summary>
		public static readonly string DACCTestScaleProgress="I0300027";
        public static readonly string DACCRestoreCalibrateDatas="I0300028";
        public static readonly string DACCDatasIsNotSaved="I0300029";
        /// <summary>
        /// The eleven scale test progress keys are consecutive, so step N maps to I0300029 plus N;
        /// step 5 gives I0300034 and step 11 gives I0300040.
        /// </summary>
        public static readonly string DACCScaleTestProgress1 = "I0300030";
        public static readonly string DACCScaleTestProgress2 = "I0300031";
        public static readonly string DACCScaleTestProgress3 = "I0300032";
        public static readonly string DACCScaleTestProgress4 = "I0300033";
        public static readonly string DACCScaleTestProgress5 = "I0300034";
        public static readonly string DACCScaleTestProgress6 = "I0300035";
        public static readonly string DACCScaleTestProgress7 = "I0300036";
        public static readonly string DACCScaleTestProgress8 = "I0300037";
        public static readonly string DACCScaleTestProgress9 = "I0300038";
        public static readonly string DACCScaleTestProgress10 = "I0300039";
        public static readonly string DACCScaleTestProgress11 = "I0300040";
        #endregion

        #region I03001XX-DebugDC
        /// <summary>
        /// The debug keys in this region are plain words rather than coded numbers, and each value
        /// equals its field name except for the DGHT_ fields.
        /// </summary>
        public static readonly string CanisterEnabled="CanisterEnabled";
		public static readonly string CanisterDisabled="CanisterDisabled";
		public static readonly string YesState="YesState";
		public static readonly string NoState="NoState";
		/// <summary>
		/// The DGHT_ prefix is dropped from the value, so DGHT_RequestAmount looks up
		/// RequestAmount.
		/// </summary>
		public static readonly string DGHT_RequestAmount = "RequestAmount";
        public static readonly string DGHT_StandardOffset = "StandardOffset";
        public static readonly string DGHT_Offset = "Offset";
        public static readonly string DGHT_StandardVariability = "StandardVariability";
        public static readonly string DGHT_Variability = "Variability";
        public static readonly string DGHT_Value = "Value";
        /// <summary>
        /// DGHT_Step differs again: its value is the plural Steps, so a resource entry named Step
        /// will not match.
        /// </summary>
        public static readonly string DGHT_Step = "Steps";
        /// <summary>
        /// RepairMode_ and RepairScene_ keys keep their prefix in the value, unlike the DGHT_ keys
        /// above.
        /// </summary>
        public static readonly string RepairMode_Amount = "RepairMode_Amount";
        public static readonly string RepairMode_Percent = "RepairMode_Percent";
        public static readonly string RepairMode_Blend = "RepairMode_Blend";
        public static readonly string RepairMode_Iterat = "RepairMode_Iterat";
        public static readonly string RepairScene_Density = "RepairScene_Density";
        public static readonly string RepairScene_Volume = "RepairScene_Volume";
        public static readonly string RepairScene_AllInstable = "RepairScene_AllInstable";
        #endregion

        #region DACC-MainPage
        /// <summary>
        /// MainPageName is a plain word key equal to its field name.
        /// </summary>
        public static readonly string MainPageName="MainPageName";
		#endregion

        #region DACC-Installdg
        /// <summary>
        /// Install dialog keys skip I0303001, I0303002, I0303007 and I0303009; only the six listed
        /// exist.
        /// </summary>
        public static readonly string SelectDispenserFirst="I0303003";
		public static readonly string CanNotDelDefaultDispenser="I0303004";
		public static readonly string NewDispenserSuccess="I0303005";
		public static readonly string NewDispenserFail="I0303006";
		public static readonly string ExitNewDispenserWizard="I0303008";
		public static readonly string ExitInstallWizard="I0303010";
		#endregion

        #region DACC-ImportColorantdg
        public static readonly string ImportColorantsFail="I0301003";
        public static readonly string IsClearImportColorants="I0301004";
        public static readonly string ColorNotAssignMoreCan="I0301005";
		#endregion

        #region DACC-Calibratdg
        /// <summary>
        /// CalibratContinue and CalibratSuspend are plain word keys, while the rest of the
        /// calibration region uses coded values.
        /// </summary>
        public static readonly string CalibratContinue="CalibratContinue";
		public static readonly string CalibratSuspend="CalibratSuspend";
		public static readonly string CalibratSelectChannelID="I0302001";
		public static readonly string CalibratSelectScheme="I0302002";
		public static readonly string ConnectScaleFail="I0302003";
        public static readonly string SelectSampleData="I0302004";
		public static readonly string CannotSaveCalibratData="I0302005";
        public static readonly string SaveCalibratDataSuccess="I0302006";
		public static readonly string CalibratFinish="I0302008";
		public static readonly string VerifyFinish="I0302009";
        /// <summary>
        /// The calibration codes jump from I0302009 to I0302023, so the scale reading and tare keys
        /// sit apart from the earlier calibration keys.
        /// </summary>
        public static readonly string CloseReadScaleDlg = "I0302023";
        public static readonly string ClearTareManually="I0302024";
        public static readonly string NoNeedClearTare = "I0302025";
        public static readonly string SetScaleParams = "I0302026";
		#endregion

        #region DACC-DispenserCmdDg
        /// <summary>
        /// Dispenser command keys run from I0304001 to I0304026, with I0304016 to I0304018 and
        /// I0304025 absent.
        /// </summary>
        public static readonly string SelectCanisterFirst="I0304001";
        public static readonly string DispenserBackflow="I0304002";
        public static readonly string DispenserPurgeAll="I0304003";
        public static readonly string DispenserPruge="I0304004";
        public static readonly string DispenserInitStepMoto="I0304005";
        public static readonly string DispenserStepMotoAscend="I0304006";
        public static readonly string DispenserStepMotoDescend="I0304007";
        public static readonly string DispenserInitValve="I0304008";
        public static readonly string DispenserOpenValve="I0304009";
        public static readonly string DispenserCloseValve="I0304010";
        public static readonly string DispenserInitGrail="I0304011";
        public static readonly string DispenserCanisterToPosition="I0304012";
        public static readonly string DispenserGrailCircumrotate="I0304013";
        public static readonly string DispenserInit="I0304014";
        public static readonly string ManualDispensing="I0304015";
        public static readonly string ReadDispenserParam="I0304019";
        public static readonly string WriteDispenserParam="I0304020";
        public static readonly string DispenserClean="I0304021";
        public static readonly string DispenserExhaustAir="I0304022";
        public static readonly string DispenserAddingColorPulp="I0304023";
        public static readonly string DispenserOutpour="I0304024";
        /// <summary>
        /// This field shares its name with DriverMessageKeys.ReStartDispenserMachine but holds a
        /// different value, so callers must name the class to get the right one.
        /// </summary>
        public static readonly string ReStartDispenserMachine="I0304026";
	    #endregion
	}
}
