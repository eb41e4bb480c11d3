/*
 * A plain data holder with no behaviour: the dictionary's language, font, module, name and title,
 * beside its entries keyed by string.
 */
using System.Collections.Generic;

namespace SollaTra.Common.Language.Model
{
    /// <summary>
    /// 一个窗体（Controls）或一个模块（Informations）的语言词典
    /// </summary>
    class LanguageDict
    {
        public LanguageType LanguageType { get; set; }

        public string LanguageName { get; set; }

        public string FontName { get; set; }

        public string ModuleName { get; set; }

        public string DictName { get; set; }

        public string Title { get; set; }

        public Dictionary<string, LanguageValueModel> DictionaryList { get; set; }

        public LanguageDict()
        {
            // Created here so a new instance starts with an empty dictionary; its Add throws on a
            // duplicate key.
            DictionaryList = new Dictionary<string, LanguageValueModel>();
        }
    }
}
