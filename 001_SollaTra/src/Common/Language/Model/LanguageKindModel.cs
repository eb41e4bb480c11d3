/*
 * Two settable strings with no checks: a language's Name and its DisplayName.
 */
namespace SollaTra.Common.Language.Model
{
    /// <summary>
    /// 语言名称及其显示名称
    /// </summary>
    class LanguageKindModel
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }
    }
}
