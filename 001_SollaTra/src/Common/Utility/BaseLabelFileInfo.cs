namespace SollaTra.Common.Utility
{
    /// <summary>
    /// 计量单位
    /// </summary>
    enum LabelUnit
    {
        /// <summary>
        /// 毫米
        /// </summary>
        Millimeter = 0,
        /// <summary>
        /// 英寸
        /// </summary>
        Inch = 1,
        /// <summary>
        /// 像素
        /// </summary>
        Pixel = 2,
    }
    /// <summary>
    /// 标签界面调用方式
    /// </summary>
    enum LabelFunctionType
    {
        /// <summary>
        /// Starts at one, so zero matches no valid calling mode.
        /// </summary>
        FormulaDetail =1,
        FormulaDispense =2,
    }
}
