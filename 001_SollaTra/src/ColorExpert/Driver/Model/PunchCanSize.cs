/*
 * Can sizes for punching, numbered SmallCan 0, MidCan 1 and BigCan 2.
 */
namespace SollaTra.ColorExpert.Driver.Model
{
    enum PunchCanSize
    {
        SmallCan=0,
        MidCan=1,
        BigCan=2,
    }
}
