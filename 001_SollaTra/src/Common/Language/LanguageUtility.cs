/*
 * Only constant strings, no logic. Container and item names come in pairs: Controls with Control,
 * and Informations with Information. Name, FontName, FontSize, IsRelation and RelationName are
 * spelt the same as properties of the language model classes.
 */
namespace SollaTra.Common.Language
{
    /// <summary>
    /// 语言包XML的节点和属性名称
    /// </summary>
    static class LanguageUtility
    {
        public const string LangRootXml = "Language";
        public const string Name = "Name";
        public const string FontName = "FontName";
        public const string FontSize = "FontSize";
        public const string LangControls = "Controls";
        public const string LangInformations = "Informations";
        public const string LangModule = "Module";
        public const string LangForm = "Form";
        public const string LangFormTitle = "Title";
        public const string LangControl = "Control";
        public const string LangInformation = "Information";
        public const string IsRelation = "IsRelation";
        public const string RelationName = "RelationName";
    }
}
