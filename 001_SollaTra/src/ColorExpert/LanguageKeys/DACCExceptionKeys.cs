/*
 * Gives two exception keys, each a letter plus seven digits, as named read-only strings.
 */
namespace SollaTra.ColorExpert.LanguageKeys{
    /// <summary>
    /// DACC ExceptionKeys
    /// Rule:[ExceptionLangResourceType]Key+SevenNumberKey
	/// </summary>
	internal static class DACCExceptionKeys{
		public static readonly string CloseScaleError="E0303002";
        public static readonly string CopyDalDataError = "E0303021";
	}
}
