/*
 * Lists the language modules by name; members take implicit values counting up from zero, so
 * reordering them changes every later value.
 */
using System.Windows.Forms;
using SollaTra.Common.Language.Model;

namespace SollaTra.ColorExpert.LanguageKeys
{
    enum LanguageModle
    {
        Tint,
        Driver,
        User,
        DACC,
        Network,
        Periphery,
        Label,
        Language,
        RepairTool,
        AppUpdate,
        Interface,
    }

}
