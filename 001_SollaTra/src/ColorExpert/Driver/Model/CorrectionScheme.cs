using System.Collections.Generic;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 校正泵方案类
    /// </summary>
    class CorrectionScheme
    {
        /// <summary>
        /// 校正方案名称
        /// </summary>
        public string SchemeName { get; set; }
        /// <summary>
        /// 校正点数量
        /// </summary>
        public int PointCount { get { return (CalibratorPoints == null) ? 0 : CalibratorPoints.Count; } }
        /// <summary>
        /// 校正点列表
        /// </summary>
        public List<CalibratorPoint> CalibratorPoints { get; set; }
    }
    /// <summary>
    /// 校正点方案
    /// </summary>
    class CalibratorPoint
    {
        /// <summary>
        /// 泵类型
        /// </summary>
        public int PumpModel { get; set; }
        /// <summary>
        /// 容量
        /// </summary>
        public double Amount { get; set; }
        /// <summary>
        /// 偏差
        /// </summary>
        public double Offset { get; set; }
        /// <summary>
        /// 次数
        /// </summary>
        public int Degree { get; set; }
        /// <summary>
        /// 变异系数
        /// </summary>
        public double Variability { get; set; }
        /// <summary>
        /// 轮次
        /// </summary>
        public int Round { get; set; }
    }
}
