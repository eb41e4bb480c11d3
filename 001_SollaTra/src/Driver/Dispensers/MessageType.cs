/*
 * Implicit numbering gives Information 0, Warning 1 and Error 2.
 */
namespace SollaTra.Driver.Dispensers
{
    public enum MessageType
    {
        Information,
        Warning,
        Error
    }
}
