/*
 * Double-head simultaneous commands reuse the single-head behaviour unchanged, including the
 * position command that names only the position.
 */
using SollaTra.ColorExpert.Driver.Config;

namespace SollaTra.ColorExpert.Driver.DispenserCommand
{
    /// <summary>
    /// 双头同步驱动命令：每个泵头有自己的位置，命令与单头同步相同
    /// </summary>
    class DoubleSimultCommand : SingleSimultCommand
    {
        public DoubleSimultCommand(DispenserConfig config) : base(config)
        {
        }
    }
}
