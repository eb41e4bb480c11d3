using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;

namespace SollaTra.ColorExpert.Driver.DispenserCommand
{
    /// <summary>
    /// 差异头同步驱动命令
    /// </summary>
    class DiffSimultCommand : SingleSimultCommand
    {
        public DiffSimultCommand(DispenserConfig config) : base(config)
        {
        }

        /// <summary>
        /// One position carries several pump models, so the model is sent with the position and
        /// comes back in the progress replies.
        /// </summary>
        protected override string PositionCmd(int posid, int pumpmodel, CanisterConfig canister)
        {
            return CmdDefine.CanisterToPosition(posid, pumpmodel);
        }
    }
}
