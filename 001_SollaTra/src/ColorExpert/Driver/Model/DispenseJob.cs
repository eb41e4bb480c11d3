using System.Collections.Generic;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 配液任务模型类
    /// </summary>
    [System.Serializable]
    class DispenseJob : BaseJob
    {
        /// <summary>
        /// 配方Id
        /// </summary>
        public int FormulaId { get; set; }
        /// <summary>
        /// 检品名称
        /// </summary>
        public string Product { get; set; }
        /// <summary>
        /// 底漆
        /// </summary>
        public string BasePrint { get; set; }
        /// <summary>
        /// 色卡号
        /// </summary>
        public string ColorCard { get; set; }
        /// <summary>
        /// 颜色RGB
        /// </summary>
        public string RGB { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }
        /// <summary>
        /// 油漆罐类型 200ML 300ML 500ML 1L
        /// </summary>
        public string CanType { get; set; }
        /// <summary>
        /// 基础量
        /// </summary>
        public double BaseAmount { get; set; }
        /// <summary>
        /// 是否集成化
        /// </summary>
        public bool Integrated { get; set; }

        /// <summary>
        /// 是否拆分色码
        /// </summary>
        public bool IsSplitColor { get; set; }
        /// <summary>
        /// 配方查询数据源的扩展属性集合
        /// </summary>
        public Dictionary<string, string> ExtendedAttributes { get; set; }
        /// <summary>
        /// 配液子任务列表
        /// </summary>
        public List<SubDispenseJob> SubJobs { get; set; }
        /// <summary>
        /// 配液任务的缓存子任务列表
        /// </summary>
        public List<SubDispenseJob> CacheSubJobs { get; set; }
    }
}
