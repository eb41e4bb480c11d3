/*
 * Splits language sets into control texts (0) and information texts (1).
 */
namespace SollaTra.Common.Language.Model
{
    enum LanguageType
    {
        Controls=0,//控件语言集
        Informations=1,//信息语言集
    }
}
