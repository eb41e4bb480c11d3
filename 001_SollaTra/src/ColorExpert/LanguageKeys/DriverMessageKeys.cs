namespace SollaTra.ColorExpert.LanguageKeys{
	/// <summary>
	/// Message Keys For Driver-Layer
	/// Rule:[LanguageResourceType]Key+SevenNumberKey
	/// </summary>
	internal static class DriverMessageKeys{
		#region  MessageBox

        #region I020010X-Callback MessageKeys
        /// <summary>
        /// Prompt keys in this region mix two ranges: I02001xx for the first three and I02000xx for
        /// the rest, from I0200003 to I0200028.
        /// </summary>
        public static readonly string PleasePutCan="I0200100";
        public static readonly string MoveGoCan="I0200101";
        public static readonly string PleaseCloseDoor="I0200102";
        public static readonly string ContinueDispenseing="I0200003";
        public static readonly string NeedMaintenance="I0200006";
        public static readonly string CleanNozzle="I0200007";
        public static readonly string NeedSmartPurge="I0200008";
        public static readonly string HumidorCleanNozzle="I0200009";
        public static readonly string UsbConnected="I0200010";
        public static readonly string ManualClearScale="I0200011";
        public static readonly string IsOutputBasePaint="I0200015";
        public static readonly string CleanBrush="I0200016";
        public static readonly string PleaseCorrectValve="I0200017";
        public static readonly string PleaseScanBarcode="I0200018";
        public static readonly string ReplaceSolution="I0200019";
        public static readonly string PleaseCleanBS="I0200020";
        public static readonly string CheckHasCacheJob="I0200021";
        public static readonly string DoneMaintenance="I0200022";
        public static readonly string PleasePutCanister="I0200023";
        public static readonly string PrepareNextCanister="I0200024";
        /// <summary>
        /// This value, I0200025, differs from DACCMessageKeys.ReStartDispenserMachine, I0304026, so
        /// the two classes point at separate entries despite the shared name.
        /// </summary>
        public static readonly string ReStartDispenserMachine="I0200025";
        public static readonly string ReadyToAddColorPaste="I0200026";
        public static readonly string PleaseOnlyCloseDoor="I0200027";
        public static readonly string BeyondPossibleCauses = "I0200028";
        #endregion

        #region  Callback扩展参数的key
        /// <summary>
        /// These are parameter names for callback extras rather than message codes; each value
        /// equals its field name.
        /// </summary>
        public static readonly string ProdName="ProdName";
        public static readonly string ColorName="ColorName";
        public static readonly string BaseName="BaseName";
        public static readonly string CanSize="CanSize";
        #endregion
		#endregion

        #region I020190X-RFID MessageKey
        /// <summary>
        /// RFID keys run without gaps from I0201001 to I0201011.
        /// </summary>
        public static readonly string SelectCanister="I0201001";
        public static readonly string CanisterSort="I0201002";
        public static readonly string SortCanisterPos="I0201003";
        public static readonly string SortColorant="I0201004";
        public static readonly string SortAmount="I0201005";
        public static readonly string CanisterInfo="I0201006";
        public static readonly string ShowColorantCode="I0201007";
        public static readonly string ShowColorantName="I0201008";
        public static readonly string ShowColorantAmount="I0201009";
        public static readonly string ShowColorantPercent="I0201010";
        public static readonly string ClickMoreFunction="I0201011";
        #endregion

        #region I020200X-DispenseService MessageKey
        /// <summary>
        /// The coded service keys run from I0202001 to I0202007 with I0202005 absent; the job names
        /// that follow are plain words.
        /// </summary>
        public static readonly string SelectDispenser="I0202001";
        public static readonly string JobIsExcuting="I0202002";
        public static readonly string ForwardJobIsExcuting="I0202003";
        public static readonly string NextJobIsExcuting="I0202004";
        public static readonly string ConnectPortFault="I0202006";
        public static readonly string TurnOnPower="I0202007";
        public static readonly string DispenseJob="DispenseJob";
        public static readonly string PurgeJob="PurgeJob";
        public static readonly string PurgeAllJob="PurgeAllJob";
        /// <summary>
        /// SmartPrugeJob keeps that spelling in its value, so a resource entry must use the same
        /// spelling to match.
        /// </summary>
        public static readonly string SmartPrugeJob="SmartPrugeJob";
        public static readonly string CleanJob="CleanJob";
        public static readonly string ExhaustAirJob="ExhaustAirJob";
        public static readonly string BackflowJob="BackflowJob";
        public static readonly string AddColorJob="AddColorJob";
        public static readonly string OpenHumidorJob="OpenHumidorJob";
        public static readonly string CloseHumidorJob="CloseHumidorJob";

        #endregion

        #region MessageKeys of CC
        /// <summary>
        /// The Main_Show_ keys cover five levels, error, fatal error, warning, information and
        /// question, each stored under its own field name.
        /// </summary>
        public static readonly string Main_Show_Error = "Main_Show_Error";
        public static readonly string Main_Show_FatalError = "Main_Show_FatalError";
        public static readonly string Main_Show_Warning = "Main_Show_Warning";
        public static readonly string Main_Show_Information = "Main_Show_Information";
        public static readonly string Main_Show_Question = "Main_Show_Question";

        #endregion
    }
}
