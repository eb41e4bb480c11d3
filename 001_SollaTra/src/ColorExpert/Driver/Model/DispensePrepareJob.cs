using System.Collections.Generic;
namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// Parallel lists of component codes, canister ids and secondary-pump PosIds, one entry per
    /// component.
    /// </summary>
    class DispensePrepareJob :BaseJob
    {
        /// <summary>
        /// 成份代码列表
        /// </summary>
        public List<string> ComponentCodeSet { get; set; }
        /// <summary>
        /// 罐体Id
        /// </summary>
        public List<int> CanisterIdSet { get; set; }
        /// <summary>
        /// 二色泵副泵POSID号
        /// </summary>
        public List<int> PosIdSet { get; set; }
    }
}
