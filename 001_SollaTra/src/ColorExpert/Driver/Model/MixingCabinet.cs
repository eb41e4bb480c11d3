using System.Collections.Generic;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 六面体信息类
    /// </summary>
    class MixingCabinet
    {
        /// <summary>
        /// 六面体显示名称
        /// </summary>
        public string MixingCabinetName { get; set; }
        /// <summary>
        /// 六面体内机代码
        /// </summary>
        public string DispenserCode { get; set; }
        /// <summary>
        /// 层数
        /// </summary>
        public int LayerCount { get; set; }
        /// <summary>
        /// 每一层的列数
        /// </summary>
        public Dictionary<int, int> ColumnCountDict { get; set; }
        /// <summary>
        /// 罐位信息集合
        /// </summary>
        public List<BarrelPosition> BarrelPositionSet { get; set; }
    }
    /// <summary>
    /// 罐位类
    /// </summary>
    class BarrelPosition
    {
        /// <summary>
        /// 罐体号
        /// </summary>
        public int CanisterId { get; set; }
        /// <summary>
        /// 层号（由下往上从1开始递增）
        /// </summary>
        public int LayerIndex { get; set; }
        /// <summary>
        /// 列号（由右往左从1开始递增）
        /// </summary>
        public int ColumnIndex { get; set; }
    }

}
