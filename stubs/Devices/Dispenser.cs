// Stand-in for a colorant dispenser on a serial line or on the network. It serves the wire
// protocol (frames STX ... ETX, see the driver's CmdDefine) on 127.0.0.1 and, through socat, on a
// pseudo-terminal: each frame received goes to the driver's own simulated machine
// (VirtualDispenser of the given dispenser type) and each frame that machine answers goes back on
// the wire, so the driver's framing on its real transports (SerialPortManage, SocketPortManage) is
// what gets exercised.
using System;
using System.Text;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.VirtualDispenserManage;

namespace Devices
{
    public sealed class Dispenser : WiredDevice
    {
        private readonly VirtualDispenser machine;
        private readonly StringBuilder frame = new StringBuilder();

        /// <summary>A dispenser of the given DispenserType, listening on the given port of 127.0.0.1.</summary>
        public Dispenser(string dispenserType, int port = 0) : base(port)
        {
            machine = new VirtualDispenser((DispenserType)Enum.Parse(typeof(DispenserType), dispenserType));
            machine.DataReceived += (s, e) =>
            {
                for (int count = machine.CmdCountToRead; count > 0; count--) Send(machine.ReadCmd() ?? "");
            };
            machine.Open();
        }

        protected override void Received(byte data)
        {
            // a start byte begins a frame; bytes outside a frame are dropped
            if (data == 0x02) frame.Clear();
            else if (frame.Length == 0) return;
            frame.Append((char)data);
            if (data == 0x03)
            {
                machine.Write(frame.ToString());
                frame.Clear();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            machine.Close();
        }
    }
}
