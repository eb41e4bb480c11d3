using System.Collections.Generic;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 配液子任务模型类
    /// </summary>
    [System.Serializable]
    class SubDispenseJob
    {
        /// <summary>
        /// 是否是首个子任务
        /// </summary>
        public bool IsFirstSubJob { get; set; }
        /// <summary>
        /// 是否是末个子任务
        /// </summary>
        public bool IsLastSubJob { get; set; }
        /// <summary>
        /// 是否是加基色
        /// </summary>
        public bool IsAddingColor { get; set; }
        /// <summary>
        /// 是否需要打孔
        /// </summary>
        public bool PunchNeeded { get; set; }
        /// <summary>
        /// 打孔罐体类型
        /// </summary>
        public PunchCanSize PunchCan { get; set; }
        /// <summary>
        /// 配液成份列表
        /// </summary>
        public List<ColorIngredient> ColorIngredients { get; set; }
    }
}
