/*
 * Kinds of notice, numbered 0 to 7, from putting or moving a can to error, remind and add-color
 * notices.
 */
namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 提示种类
    /// </summary>
    enum NoticeType
    {
        PutCan = 0,
        MoveCan = 1,
        ContinueJob = 2,
        GenericMsg = 3,
        ErrorMsg = 4,
        Remind = 5,
        Punch = 6,
        AddColor = 7,
    }
}
