namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// driver中的计量单位
    /// </summary>
    struct DriverUnit
    {
        /// <summary>
        /// 计量单位ID
        /// </summary>
        public int UnitId;
        /// <summary>
        /// 计量单位标记
        /// </summary>
        public string UnitName;
        /// <summary>
        /// 计量单位展示精度
        /// </summary>
        public int UnitPrecision;
        /// <summary>
        /// 换算比
        /// </summary>
        public double UnitRatio;
        /// <summary>
        /// 作业种类
        /// </summary>
        public int UnitType;
    }
}
