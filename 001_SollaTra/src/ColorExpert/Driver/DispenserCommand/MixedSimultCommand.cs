using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;

namespace SollaTra.ColorExpert.Driver.DispenserCommand
{
    /// <summary>
    /// 混合同步驱动命令
    /// </summary>
    class MixedSimultCommand : SingleSimultCommand
    {
        public MixedSimultCommand(DispenserConfig config) : base(config)
        {
        }

        /// <summary>
        /// Only canisters of pump series 2 or 3 have several pump models on one position, so only
        /// they send the model with the position.
        /// </summary>
        protected override string PositionCmd(int posid, int pumpmodel, CanisterConfig canister)
        {
            return canister.PumpSeries == 2 || canister.PumpSeries == 3 ? CmdDefine.CanisterToPosition(posid, pumpmodel) : CmdDefine.CanisterToPosition(posid);
        }
    }
}
