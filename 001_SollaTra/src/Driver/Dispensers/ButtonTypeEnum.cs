/*
 * Button values are distinct powers of two, so they can be OR'ed together, e.g. Confirm|Continue
 * is 6.
 */
namespace SollaTra.Driver.Dispensers
{
    public enum ButtonTypeEnum
    {
        NoButton = 1,
        Confirm = 2,
        Continue = 4,
        Suspend = 8
    }
}
