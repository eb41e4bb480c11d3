/*
 * Result codes where RegSuccess is zero and every other outcome is nonzero.
 */
namespace SollaTra.Driver.Dispensers
{
    public enum RegResult
    {
        RegSuccess = 0,

        RegFailed = 1,

        RegOver = 2,

        DateError = 3
    }
}
