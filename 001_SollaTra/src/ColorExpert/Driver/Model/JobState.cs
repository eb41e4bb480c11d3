/*
 * Job states are numbered 1 to 4 from waiting to executive, and zero is kept for undefined.
 */
namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 作业状态
    /// </summary>
    enum JobState
    {
        Undefined = 0,
        Waiting = 1,
        Preproces = 2,
        Communicate = 3,
        Executive = 4,
    }
}
