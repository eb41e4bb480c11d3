/*
 * Lists driver error keys as named strings in two groups: codes reported by the SCM, and errors
 * from the dispense service. Every value is the letter E followed by seven digits. The SCM group
 * shares one prefix and ends in the field's own number, while the service group uses a second
 * prefix split into a low and a high block.
 */
namespace SollaTra.ColorExpert.LanguageKeys{
	/// <summary>
	/// Driver ExceptionKeys
	/// Rule:[ExceptionLangResourceType]Key+SevenNumberKey
	/// </summary>
	internal static class DriverExceptionKeys{

        #region SCM Error Keys
	    /// <summary>
	    /// Each SCMErrorEnn field maps to E02090 followed by the two-digit nn, so SCMErrorE07 gives
	    /// E0209007 and SCMErrorE45 gives E0209045.
	    /// </summary>
	    public static readonly string SCMErrorE01="E0209001";
		public static readonly string SCMErrorE02="E0209002";
		public static readonly string SCMErrorE03="E0209003";
		public static readonly string SCMErrorE04="E0209004";
		public static readonly string SCMErrorE05="E0209005";
		public static readonly string SCMErrorE06="E0209006";
		public static readonly string SCMErrorE07="E0209007";
		public static readonly string SCMErrorE08="E0209008";
		public static readonly string SCMErrorE09="E0209009";
		public static readonly string SCMErrorE10="E0209010";
		public static readonly string SCMErrorE11="E0209011";
		public static readonly string SCMErrorE12="E0209012";
		public static readonly string SCMErrorE13="E0209013";
		public static readonly string SCMErrorE14="E0209014";
		public static readonly string SCMErrorE15="E0209015";
		public static readonly string SCMErrorE16="E0209016";
		public static readonly string SCMErrorE17="E0209017";
		public static readonly string SCMErrorE18="E0209018";
		public static readonly string SCMErrorE19="E0209019";
		public static readonly string SCMErrorE20="E0209020";
		/// <summary>
		/// E21 has no field, so an SCM code 21 has no key in this class; the same holds for E27 to
		/// E30.
		/// </summary>
		public static readonly string SCMErrorE22="E0209022";
		public static readonly string SCMErrorE23="E0209023";
		public static readonly string SCMErrorE24="E0209024";
		public static readonly string SCMErrorE25="E0209025";
		public static readonly string SCMErrorE26="E0209026";
		public static readonly string SCMErrorE31="E0209031";
		public static readonly string SCMErrorE32="E0209032";
		public static readonly string SCMErrorE33="E0209033";
		public static readonly string SCMErrorE34="E0209034";
		public static readonly string SCMErrorE35="E0209035";
		public static readonly string SCMErrorE36="E0209036";
		public static readonly string SCMErrorE37="E0209037";
		public static readonly string SCMErrorE38="E0209038";
		public static readonly string SCMErrorE39="E0209039";
		public static readonly string SCMErrorE40="E0209040";
		public static readonly string SCMErrorE41="E0209041";
		public static readonly string SCMErrorE42="E0209042";
		public static readonly string SCMErrorE43="E0209043";
		public static readonly string SCMErrorE44="E0209044";
        public static string SCMErrorE45 = "E0209045";
		public static readonly string SCMErrorE46="E0209046";
		public static readonly string SCMErrorE47="E0209047";
		public static readonly string SCMErrorE48="E0209048";
		public static readonly string SCMErrorE49="E0209049";
		public static readonly string SCMErrorE50="E0209050";
		public static readonly string SCMErrorE51="E0209051";
		public static readonly string SCMErrorE52="E0209052";
		public static readonly string SCMErrorE53="E0209053";
		/// <summary>
		/// After E53 the list jumps to E61, and E62 and E66 to E70 are also absent.
		/// </summary>
		public static readonly string SCMErrorE61="E0209061";
		public static readonly string SCMErrorE63="E0209063";
		public static readonly string SCMErrorE64="E0209064";
		public static readonly string SCMErrorE65="E0209065";
        /// <summary>
        /// E71 is the highest SCM code with a key here.
        /// </summary>
        public static readonly string SCMErrorE71="E0209071";
        #endregion

        #region DispenseService Error Keys
	    /// <summary>
	    /// Dispense service keys use E0200 and fall in two blocks: E02001xx for dispense, purge,
	    /// backflow, agitation, fill position and init, and E02002xx from DispenserBusy onward.
	    /// </summary>
	    public static readonly string DispenseingError="E0200100";
        public static readonly string PurgeError = "E0200101";
        public static readonly string BackFlowError = "E0200104";
        public static readonly string StartAgitationError = "E0200105";
        public static readonly string MoveToFillPosError = "E0200108";
        public static readonly string DispenserInitError = "E0200120";
        /// <summary>
        /// DispenserBusy opens the E02002xx block, whose codes skip E0200207, E0200212, E0200215,
        /// E0200218 and E0200219.
        /// </summary>
        public static readonly string DispenserBusy = "E0200201";
        public static readonly string ExhaustError = "E0200202";
        public static readonly string DispenserParamError = "E0200203";
        public static readonly string DebugDispenserError = "E0200204";
        public static readonly string CalibrationError = "E0200205";
        public static readonly string VerifyError = "E0200206";
        /// <summary>
        /// ReadPortError and WritePortError take adjacent codes, E0200208 and E0200209, followed by
        /// CmdCheckError and BufferOverflowrError at 210 and 211.
        /// </summary>
        public static readonly string ReadPortError = "E0200208";
        public static readonly string WritePortError = "E0200209";
        public static readonly string CmdCheckError = "E0200210";
        public static readonly string BufferOverflowrError = "E0200211";
        public static readonly string ShutDownError="E0200213";
        public static readonly string OpenHumidorError = "E0200214";
        public static readonly string ValveDirectionError = "E0200216";
        /// <summary>
        /// The keys from InitScaleFailed to the end run from E0200217 to E0200226, with only
        /// E0200218 and E0200219 missing.
        /// </summary>
        public static readonly string InitScaleFailed = "E0200217";
        public static readonly string BeyondTolerance = "E0200220";
        public static readonly string DispenserModelMismatch = "E0200221";
        public static readonly string ScaleZeroFailed = "E0200222";
        public static readonly string ScaleWeightFailed = "E0200223";
        public static readonly string ScaleRangeFailed = "E0200224";
        public static readonly string SpillCheckingFailed = "E0200225";
        /// <summary>
        /// ScaleReadingsError, E0200226, is the last and highest service key.
        /// </summary>
        public static readonly string ScaleReadingsError = "E0200226";
        #endregion
	}
}
