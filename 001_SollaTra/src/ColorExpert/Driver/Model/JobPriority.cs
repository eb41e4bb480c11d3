/*
 * Job priority levels: Primary to Fifth are numbered 1 to 5, and zero means undefined.
 */
namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 作业优先级
    /// </summary>
    enum JobPriority
    {
        Undefined = 0,
        Primary = 1,
        Secondary = 2,
        Tertiary = 3,
        Quartus = 4,
        Fifth = 5,
    }
}
