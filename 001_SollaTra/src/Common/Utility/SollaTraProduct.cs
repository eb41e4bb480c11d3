/*
 * Gives each product a fixed number from 0 to 20 without gaps; because every value is explicit, a
 * new member needs an unused number so that it does not collide with an existing one.
 */
namespace SollaTra.Common.Utility
{
    enum SollaTraProduct
    {
        ColorExpert = 0,
        FactoryColor = 1,
        ColorLink = 2,
        FactoryColor2 = 3,
        FactoryLab = 4,
        FormulaExpert = 5,
        FillingExpert = 6,
        AutoPaint = 7,
        InkExpert = 8,
        AutoPaintLab = 9,
        AutoPaint2 = 10,
        DyeingExpert = 11,
        ColorExpertLab = 12,
        ColorCloud = 13,
        ColorLink3 = 14,
        MaterialTrace = 15,
        MultColorPaint = 16,
        ColorExpert4 = 17,
        SopManager = 18,
        ColorExpertIxbeDor = 19,
        ColorExpertDuFang = 20,
    }
}
