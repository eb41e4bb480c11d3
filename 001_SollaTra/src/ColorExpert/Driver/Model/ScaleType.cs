/*
 * Scale kinds are numbered 0 to 8: Manual is zero and each named scale takes the following values
 * in order.
 */
namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 电子称种类
    /// </summary>
    enum ScaleType
    {
        Manual = 0,
        Mettler_Toledo = 1,
        Sartorius = 2,
        T_Scale = 3,
        Kern_Scale = 4,
        And_Scale = 5,
        Setra_Scale = 6,
        Denver_Scale = 7,
        Radwag_Scale = 8,
    }
}
