// Stand-in for an electronic balance, answering the commands of the kind its configuration names
// (a <Scale> element of CalibratorConfig.XML, read as the driver's ScaleDriver reads it): Mettler,
// Sartorius, Kern, A&D, Setra, Denver, Radwag on a serial line (see WiredDevice), or the custom
// scale, whose commands and reply framing come from its <CustomScale> settings. It weighs what lies
// on its pan (Load, grams) less its own zero and tare, which its zero and tare commands set; its
// power commands switch it off (then it answers nothing but power on) and on. For the manual scale
// it is the operator's side: when the driver's ready.sig appears in the working folder, it answers
// the weight in readweight.wg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Devices
{
    public sealed class Scale : WiredDevice
    {
        private const string ESC = "\u001b";
        private readonly string kind;
        private readonly XElement custom;
        private readonly string weigh, tare, zero, poweron, poweroff, head, end, newline;
        private readonly StringBuilder line = new StringBuilder();
        private readonly Thread manual;
        private double zeropoint, tarevalue;
        private bool stop;

        public Scale(XElement config, double load) : base(0)
        {
            Load = load;
            // a scale whose power the driver switches waits in standby
            PoweredOn = (string)config.Element("EnablePower") != "1";
            kind = (string)config.Element("ScaleType");
            custom = config.Element("CustomScale") ?? new XElement("CustomScale");
            // default commands of each kind, as its driver sends them
            string[] defaults;
            switch (kind)
            {
                case "Mettler_Toledo": defaults = new[] { "S", "T", "Z", "PWR 1", "PWR 0" }; break;
                case "Sartorius": defaults = new[] { "P", "T", "V", "ON", "OFF" }; break;
                case "Kern_Scale": defaults = new[] { "O9", "T ", "T ", "ON", "OFF" }; break;
                case "And_Scale": defaults = new[] { "S", "R", "R", "ON", "OFF" }; break;
                case "Setra_Scale": defaults = new[] { "p", "t", "t", "ON", "OFF" }; break;
                case "Radwag_Scale": defaults = new[] { "S ", "T ", "Z ", "ON", "OFF" }; break;
                case "T_Scale": defaults = new[] { "ST", "T", "Z", "ON", "OFF" }; break;
                default: defaults = new[] { "S", "T", "Z", "ON", "OFF" }; break;
            }
            string[] names = { "GetWeighCmd", "ThrowTareCmd", "ClearZeroCmd", "PowerOnCmd", "PowerOffCmd" };
            string[] commands = names.Select((n, i) => string.IsNullOrEmpty((string)config.Element(n)) ? defaults[i] : (string)config.Element(n)).ToArray();
            head = kind == "Sartorius" ? ESC : kind == "T_Scale" && Setting("SendCmdHasHead", "0") == "1" ? Hex(Setting("SendCmdHexHead", "1B")) : "";
            end = kind == "T_Scale" && Setting("SendCmdHasEnd", "0") == "1" ? Hex(Setting("SendCmdHexEnd", "00 00")) : "";
            newline = kind == "T_Scale" ? Hex(Setting("CmdHexNewLine", "0D 0A")) : "\r\n";
            weigh = commands[0]; tare = commands[1]; zero = commands[2]; poweron = commands[3]; poweroff = commands[4];
            if (kind == "Manual")
            {
                manual = new Thread(AnswerFiles) { IsBackground = true };
                manual.Start();
            }
        }

        /// <summary>Grams lying on the pan.</summary>
        public double Load { get; set; }

        public double Net { get { return Math.Round(Load - zeropoint - tarevalue, 3); } }

        public bool PoweredOn { get; private set; }

        /// <summary>Raised after each tare the scale takes.</summary>
        public event EventHandler Tared;

        protected override void Received(byte data)
        {
            line.Append((char)data);
            // commands end with the line end; a custom scale sending without it ends them with its end bytes
            string terminator = kind == "T_Scale" && Setting("SendCmdByLine", "1") != "1" ? end : newline;
            if (terminator.Length == 0 || !line.ToString().EndsWith(terminator)) return;
            string command = line.ToString(0, line.Length - terminator.Length);
            line.Clear();
            if (head.Length > 0 && command.StartsWith(head)) command = command.Substring(head.Length);
            if (end.Length > 0 && command.EndsWith(end)) command = command.Substring(0, command.Length - end.Length);
            foreach (string reply in Answer(command)) Send(reply + newline);
        }

        private IEnumerable<string> Answer(string command)
        {
            if (command == poweron) PoweredOn = true;
            if (!PoweredOn) return new string[0];
            if (command == weigh) return Weight();
            if (command == tare)
            {
                tarevalue = Math.Round(Load - zeropoint, 3);
                if (Tared != null) Tared(this, EventArgs.Empty);
                return Acknowledge("T");
            }
            if (command == zero)
            {
                zeropoint = Load;
                tarevalue = 0;
                return Acknowledge("Z");
            }
            if (command == poweroff) PoweredOn = false;
            return command == poweron || command == poweroff ? Acknowledge("PWR") : new string[0];
        }

        private IEnumerable<string> Weight()
        {
            double net = Net;
            string sign = net < 0 ? "-" : "+";
            string value = Format(Math.Abs(net));
            switch (kind)
            {
                case "Mettler_Toledo": return new[] { "S S " + Format(net).PadLeft(10) + " g" };
                case "Sartorius": return new[] { "N     " + sign + value.PadLeft(8) + " g  " };
                case "Kern_Scale": return new[] { Format(net).PadLeft(9) + "  g " };
                case "And_Scale": return new[] { "ST," + sign + value.PadLeft(8, '0') + "  g" };
                case "Denver_Scale": return new[] { "ST,GS," + Format(net).PadLeft(9) + " g" };
                case "Radwag_Scale": return new[] { "S A", "S    " + (sign.Replace("+", "") + value).PadLeft(10) + " g  " };
                case "T_Scale":
                    List<string> lines = new List<string>();
                    if (Setting("HasWeighState", "0") == "1") lines.Add(Setting("WeighStateHead", ""));
                    lines.Add((Setting("WeighResultHasHead", "1") == "1" ? Setting("WeighResultHead", "ST") : "") + "," + Format(net) + Setting("WeighResultEnd", "g"));
                    return lines;
                default: return new[] { Format(net).PadLeft(9) + " g" };
            }
        }

        /// <summary>What each kind answers to tare ("T"), zero ("Z") and power ("PWR").</summary>
        private IEnumerable<string> Acknowledge(string what)
        {
            switch (kind)
            {
                case "Mettler_Toledo": return new[] { what == "T" ? "T S " + Format(tarevalue).PadLeft(10) + " g" : what == "Z" ? "Z A" : "PWR A" };
                case "And_Scale": return what == "PWR" ? new string[0] : new[] { "\u0006", "\u0006" };
                case "Radwag_Scale": return what == "PWR" ? new string[0] : new[] { what + " A", what + " D" };
                case "T_Scale":
                    if (what != "T" || Setting("HasTareResult", "0") != "1") return new string[0];
                    bool withweight = Setting("HasTareWeigh", "0") == "1";
                    List<string> lines = new List<string>();
                    if (withweight && Setting("HasWeighState", "0") == "1") lines.Add(Setting("WeighStateHead", ""));
                    lines.Add(Setting("TareResultHead", "").Split(';')[0] + (withweight ? "," + Format(tarevalue) + Setting("WeighResultEnd", "g") : ""));
                    return lines;
                default: return new string[0];
            }
        }

        private void AnswerFiles()
        {
            while (!stop)
            {
                if (File.Exists("ready.sig"))
                {
                    File.Delete("ready.sig");
                    File.WriteAllText("readweight.tmp", Format(Net));
                    File.Move("readweight.tmp", "readweight.wg");
                }
                Thread.Sleep(10);
            }
        }

        private string Setting(string name, string defaultvalue)
        {
            string value = (string)custom.Element(name);
            return value ?? defaultvalue;
        }

        private static string Hex(string bytes)
        {
            return new string(bytes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => (char)int.Parse(b, NumberStyles.HexNumber)).ToArray());
        }

        private static string Format(double grams)
        {
            return grams.ToString("0.000", CultureInfo.InvariantCulture);
        }

        public override void Dispose()
        {
            stop = true;
            if (manual != null)
            {
                manual.Join(1000);
                File.Delete("readweight.wg");
            }
            base.Dispose();
        }
    }
}
