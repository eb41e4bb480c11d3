// Part of the CyUSB stand-in: stands in for the colour-reading device itself, a "COLORCATCH NANO"
// on the simulated USB bus (UsbBus), answering on its bulk endpoints the protocol Drasator speaks.
// Frames: 55, length (count of the bytes between it and the checksum), ..., checksum (low byte of
// the two's complement of the sum of every byte but the first). Frames with a wrong length or
// checksum are ignored.
// - Freshly powered, it offers its metadata "55 04 00 38 00 00 C4" and takes no command until the
//   host writes 00 00 at 80 38 ("55 06 00 02 00 00 80 38 40"). Other "00 02" writes (the host's
//   acknowledgement of an answer: value = the answer's counter at 00 42) and the "00 12"/"00 3F"
//   set-ups need no answer.
// - A command "55 LL 00 43 cc cc tt tt op ..." (counter, image type, opcode) is acknowledged with
//   "55 07 00 43 cc cc tt tt 43 cs", then answered with "55 LL 00 42 cc cc tt tt ... cs":
//   80 identity: hardware, software and CPLD versions (3 bytes each, low byte first), model
//      (4 ASCII), 0, serial (9 ASCII), 0;
//   91 p v lo hi: 16-bit register 0xvp set to 0xhilo, echoed;
//   A1 04 / A2: LED on / off, answered "A1 04" / "A2 22";
//   83 image: a 10-byte head "55 FF C4 07 00 42 cc cc tt tt", 98 packets of 512 Bayer bytes
//      (224x224, GRBG) and a 2-byte tail: status (0 = good) and checksum of the whole frame.
// - Its push button sends, unasked, "55 07 00 42 nn nn 00 00 02 cs" (nn: count of presses).
// Each image is computed from what lies in front of it (UsbBus.Scene), its LED, its exposure
// (registers 3012 rows x 300C line length + 3014 fine time), its colour sensitivities and noise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace CyUSB
{
    internal class SimulatedNano : UsbFunction
    {
        private static readonly double[] Sensitivity = { 0.8, 1.0, 0.7 }; // red, green, blue sites
        private const double ExposureForFullWhite = 3800; // white gives 255 on green sites
        private const double AmbientLight = 0.08; // share of the LED's light with the LED off

        // Versions low byte first (hardware 0362, software 0215, CPLD 0112), model, serial.
        private static readonly byte[] Identity = new byte[] { 0x80, 0x62, 0x03, 0x00, 0x15, 0x02, 0x00, 0x12, 0x01, 0x00 }
            .Concat(Encoding.ASCII.GetBytes("NANO\0NANO00042\0")).ToArray();

        private readonly Queue<byte[]> packetsToHost = new Queue<byte[]>();
        private readonly Dictionary<int, int> registers = new Dictionary<int, int> { { 0x300C, 434 }, { 0x3012, 9 }, { 0x3014, 153 } };
        private readonly Random noise = new Random();
        private bool initialised;
        private bool ledOn;
        private int presses;

        internal SimulatedNano()
        {
            Name = "COLORCATCH NANO";
            FriendlyName = "COLORCATCH NANO USB Device";
            DeviceId = @"USB\VID_0ACE&PID_0001\NANO00042";
            DriverGuid = new Guid("8f3e62a1-5c2d-4b7e-9a41-0d6c2f1b7e35");
            Send(WithChecksum(0x55, 0x04, 0x00, 0x38, 0x00, 0x00));
        }

        internal void PressButton()
        {
            presses++;
            Send(WithChecksum(0x55, 0x07, 0x00, 0x42, (byte) (presses >> 8), (byte) presses, 0x00, 0x00, 0x02));
        }

        internal override bool Transfer(bool toHost, byte[] buffer, ref int length, uint timeoutMs)
        {
            if (!toHost)
            {
                lock (registers) Receive(buffer.Take(length).ToArray());
                return true;
            }
            lock (packetsToHost)
            {
                var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (packetsToHost.Count == 0)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        length = 0;
                        return false;
                    }
                    Monitor.Wait(packetsToHost, left);
                }
                var packet = packetsToHost.Dequeue();
                length = Math.Min(length, packet.Length);
                Array.Copy(packet, buffer, length);
                return true;
            }
        }

        private void Receive(byte[] frame)
        {
            if (frame.Length < 4 || frame[0] != 0x55 || frame[1] != frame.Length - 3 || (byte) Sum(frame, 1, frame.Length) != 0)
                return;
            if (frame[3] == 0x02 && frame[6] == 0x80 && frame[7] == 0x38) initialised = true;
            if (frame[3] != 0x43 || !initialised) return;

            Send(Answer(0x43, frame, 0x43));
            switch (frame[8])
            {
                case 0x80:
                    Send(Answer(0x42, frame, Identity));
                    break;
                case 0x91:
                    registers[frame[10] << 8 | frame[9]] = frame[12] << 8 | frame[11];
                    Send(Answer(0x42, frame, frame.Skip(8).Take(5).ToArray()));
                    break;
                case 0xA1:
                    ledOn = true;
                    Send(Answer(0x42, frame, 0xA1, 0x04));
                    break;
                case 0xA2:
                    ledOn = false;
                    Send(Answer(0x42, frame, 0xA2, 0x22));
                    break;
                case 0x83:
                    SendImage(frame);
                    break;
            }
        }

        private void SendImage(byte[] command)
        {
            var frame = new byte[10 + 224 * 224 + 2];
            new byte[] { 0x55, 0xFF, 0xC4, 0x07, 0x00, 0x42, command[4], command[5], command[6], command[7] }.CopyTo(frame, 0);
            var scene = UsbBus.Scene;
            var exposure = registers[0x3012] * registers[0x300C] + registers[0x3014];
            var light = (ledOn ? 1 : AmbientLight) * exposure / ExposureForFullWhite;
            for (var y = 0; y < 224; y++)
            for (var x = 0; x < 224; x++)
            {
                var colour = scene[x * scene.Length / 224];
                // GRBG: red on even rows' odd columns, blue on odd rows' even columns, else green.
                var site = y % 2 == 0 ? (x % 2 == 1 ? 0 : 1) : (x % 2 == 0 ? 2 : 1);
                var reflectance = site == 0 ? colour.R : site == 1 ? colour.G : colour.B;
                var value = reflectance * Sensitivity[site] * light + (noise.NextDouble() - 0.5) * 3;
                frame[10 + y * 224 + x] = (byte) Math.Max(0, Math.Min(255, Math.Round(value)));
            }
            frame[frame.Length - 2] = 0;
            frame[frame.Length - 1] = (byte) -Sum(frame, 1, frame.Length - 1);

            var packets = new List<byte[]> { frame.Take(10).ToArray() };
            for (var offset = 10; offset < frame.Length - 2; offset += 512)
                packets.Add(frame.Skip(offset).Take(512).ToArray());
            packets.Add(frame.Skip(frame.Length - 2).ToArray());
            Send(packets.ToArray());
        }

        /// <summary>55, length, 00, kind, the command's counter and image type, payload, checksum.</summary>
        private static byte[] Answer(byte kind, byte[] command, params byte[] payload)
        {
            var head = new byte[] { 0x55, (byte) (6 + payload.Length), 0x00, kind, command[4], command[5], command[6], command[7] };
            return WithChecksum(head.Concat(payload).ToArray());
        }

        private static byte[] WithChecksum(params byte[] frame)
        {
            return frame.Concat(new[] { (byte) -Sum(frame, 1, frame.Length) }).ToArray();
        }

        private static int Sum(byte[] bytes, int from, int to)
        {
            var sum = 0;
            for (var i = from; i < to; i++) sum += bytes[i];
            return sum;
        }

        private void Send(params byte[][] packets)
        {
            lock (packetsToHost)
            {
                foreach (var packet in packets) packetsToHost.Enqueue(packet);
                Monitor.PulseAll(packetsToHost);
            }
        }
    }
}
