/*
 * Settable, unchecked entry data: key, value and font size, plus a relation flag with its
 * RelationName.
 */
namespace SollaTra.Common.Language.Model
{
    /// <summary>
    /// 词典中的一个词条
    /// </summary>
    class LanguageValueModel
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public float FontSize { get; set; }

        public bool IsRelation { get; set; }

        public string RelationName { get; set; }
    }
}
