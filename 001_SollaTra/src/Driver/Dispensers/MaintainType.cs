/*
 * Maintenance kinds numbered 0 to 4, from adding color to exhausting air.
 */
namespace SollaTra.Driver.Dispensers
{
    public enum MaintainType
    {
        AddingColor = 0,
        Backflow = 1,
        Purge = 2,
        Agitation = 3,
        ExhaustAir = 4
    }
}
