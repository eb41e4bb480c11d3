// Stand-in for CyUSB, the USB library of the colour-reading device (outside code that can't be
// had here). Only the members Drasator calls. Devices are found on a USB bus by driver GUID and
// index, and talked to through two bulk endpoints. The bus (UsbBus) holds the devices plugged in:
// the simulated colour reader of SimulatedNano.cs; with none plugged in, none is found and every
// transfer fails, as on a machine without the device.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace CyUSB
{
    /// <summary>A device on the bus: its names and the far end of its bulk endpoints.</summary>
    internal abstract class UsbFunction
    {
        internal Guid DriverGuid;
        internal string Name;
        internal string FriendlyName;
        internal string DeviceId;

        /// <summary>Moves up to length bytes (IN: to the host, else to the device) and sets
        /// length to the bytes moved; false when the transfer fails or times out.</summary>
        internal abstract bool Transfer(bool toHost, byte[] buffer, ref int length, uint timeoutMs);
    }

    /// <summary>
    /// The USB bus and what lies in front of the colour reader. Tests and the example plug and
    /// unplug the simulated device here, place colours before it and press its button. Plugging
    /// enumerates the device as Windows does (its key under SYSTEM\CurrentControlSet\Enum\USB in
    /// the registry, then a Plug and Play arrival seen through the WMI stand-in).
    /// </summary>
    public static class UsbBus
    {
        internal static readonly List<UsbFunction> Devices = new List<UsbFunction>();

        /// <summary>The colours in front of the device, side by side in equal vertical bands.</summary>
        public static Color[] Scene { get; set; } = { Color.Black };

        /// <summary>Plugs in a freshly powered simulated COLORCATCH NANO.</summary>
        public static void Plug()
        {
            var nano = new SimulatedNano();
            const string usbClass = "{36FC9E60-C465-11CF-8056-444553540000}";
            using (var driver = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Class\" + usbClass + @"\0000"))
                driver.SetValue("DriverBase", "CyUSB");
            using (var instance = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\" + nano.DeviceId))
            using (var parameters = instance.CreateSubKey("Device Parameters"))
            {
                instance.SetValue("Driver", usbClass + @"\0000");
                parameters.SetValue("DriverGUID", nano.DriverGuid.ToString("B"));
            }
            lock (Devices) Devices.Add(nano);
            PnpEntities.Arrive(new Dictionary<string, object>
            {
                { "DeviceID", nano.DeviceId }, { "Caption", nano.FriendlyName }, { "Description", nano.FriendlyName }
            });
        }

        public static void Unplug()
        {
            List<UsbFunction> gone;
            lock (Devices)
            {
                gone = Devices.ToList();
                Devices.Clear();
            }
            foreach (var device in gone) PnpEntities.Leave(device.DeviceId);
        }

        public static void PressButton()
        {
            lock (Devices) Devices.OfType<SimulatedNano>().ToList().ForEach(nano => nano.PressButton());
        }

        internal static List<UsbFunction> WithGuid(Guid guid)
        {
            lock (Devices) return Devices.Where(d => d.DriverGuid == guid).ToList();
        }

        internal static bool IsPlugged(UsbFunction device)
        {
            lock (Devices) return Devices.Contains(device);
        }
    }

    public interface IBulkTransfer
    {
        bool Write(ref byte[] buf, ref int len);
    }

    public class BulkEndpoint : IBulkTransfer
    {
        private readonly UsbFunction device;
        private readonly bool isIn;
        private uint timeout = 1000;

        internal BulkEndpoint(UsbFunction device, bool isIn)
        {
            this.device = device;
            this.isIn = isIn;
        }

        public bool IsIn()
        {
            return isIn;
        }

        public void SetTimeOut(uint ms)
        {
            timeout = ms;
        }

        /// <summary>One bulk transfer in the endpoint's direction; len becomes the bytes moved.</summary>
        public bool Write(ref byte[] buf, ref int len)
        {
            if (!UsbBus.IsPlugged(device))
            {
                len = 0;
                return false;
            }
            return device.Transfer(isIn, buf, ref len, timeout);
        }
    }

    public abstract class USBDevice : IDisposable
    {
        public string Name { get; protected set; }
        public string FriendlyName { get; protected set; }
        public string DeviceId { get; protected set; }

        public abstract int DeviceCount();

        public abstract bool Open(byte index);

        /// <summary>Takes the PnP entity's DeviceID, by which its removal is reported.</summary>
        public void AdditionnalInformation(ManagementBaseObject pnpEntity)
        {
            DeviceId = (string) pnpEntity["DeviceID"];
        }

        public abstract void Dispose();
    }

    public abstract class UsbDeviceWrapper : USBDevice
    {
        public BulkEndpoint InEndPt { get; protected set; }
        public BulkEndpoint OutEndPt { get; protected set; }
        public bool AlreadyDisposed { get; protected set; }

        public override void Dispose()
        {
            AlreadyDisposed = true;
        }
    }

    /// <summary>Handle on the index-th device of the bus that uses the given driver GUID.</summary>
    public class RawIOControl : UsbDeviceWrapper
    {
        public static readonly Guid USBLOC_GUID = new Guid("d5fd62b7-8170-410e-a5a7-2c6e46ada73c");
        public static readonly Guid USBFX_GUID = new Guid("17e5f12c-f45b-4623-bd0c-cfbe5489fb5d");
        public static readonly Guid USBFX3_GUID = new Guid("2054bc5e-d849-4a2b-ae61-6dbee47ec10e");

        private readonly Guid guid;

        public RawIOControl(Guid guid)
        {
            this.guid = guid;
        }

        public override int DeviceCount()
        {
            return UsbBus.WithGuid(guid).Count;
        }

        public override bool Open(byte index)
        {
            var devices = UsbBus.WithGuid(guid);
            if (index >= devices.Count) return false;
            var device = devices[index];
            Name = device.Name;
            FriendlyName = device.FriendlyName;
            DeviceId = device.DeviceId;
            InEndPt = new BulkEndpoint(device, true);
            OutEndPt = new BulkEndpoint(device, false);
            AlreadyDisposed = false;
            return true;
        }
    }
}
