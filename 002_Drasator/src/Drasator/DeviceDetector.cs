/*
 * Tracks USB devices reached through CyUSB and announces them with DeviceInserted and
 * DeviceRemoved. The constructor first starts two WMI watchers that poll every two seconds for
 * created and deleted Win32_PnPEntity instances, then runs an initial scan. Scans read driver
 * GUIDs from the registry into dbcc_classguid, open every device index under each GUID, and add
 * opened devices to DeviceList. The initial scan also requires a USB hub entry whose Description
 * equals the device's FriendlyName. Removal events look devices up by DeviceID, raise
 * DeviceRemoved, then drop and dispose them.
 */
using System;
using System.Collections;
using System.Management;
using System.Collections.Generic;
using System.Linq;
using CyUSB;
using Microsoft.Win32;
using Checksums;

namespace Drasator
{
    public class DeviceDetector : IDisposable
    {
        #region Creation d'un event pour la detection d'un appareil
        
        // Define the delegate prototype.
        public delegate void DeviceInsertedHandler(object sender, DeviceChangedEventArgs eventArgs);
        /// <summary>
        /// Handlers of both events receive the device name in DeviceName.
        /// </summary>
        public delegate void DeviceRemovedHandler(object sender, DeviceChangedEventArgs eventArgs);

        /// <summary>
        /// Raised by removalEvent before the device is removed and disposed, and also for untracked
        /// removals with the name "null".
        /// </summary>
        public event DeviceDetector.DeviceRemovedHandler DeviceRemoved;
        /// <summary>
        /// Raised once per device added to DeviceList, both in the initial scan and in
        /// arrivalEvent.
        /// </summary>
        public event DeviceDetector.DeviceInsertedHandler DeviceInserted;
        
        #endregion

        #region Attributes & Constructor

        // Object Management d'arrivé d'un appareil
        private ManagementEventWatcher arrival;

        // Object Management de la suppression d'un appareil
        private ManagementEventWatcher removal;

        /// <summary>
        /// Driver GUIDs gathered by findXPusbGUIDs and stored as boxed Guid values. Both scans read
        /// it and nothing here clears it, so it only grows.
        /// </summary>
        private readonly ArrayList dbcc_classguid = new ArrayList();

        // Liste des appareils detectés
        public List<USBDevice> DeviceList = new List<USBDevice>();

        /// <summary>
        /// Initial scan, run once from the constructor. For each known GUID it asks a throwaway
        /// RawIOControl for the device count, then opens each index with its own object.
        /// </summary>
        private void detection()
        {
            ManagementObjectCollection mgmtObjEnumerator;
            using (
                var mgmtObjSearcher = new ManagementObjectSearcher("Select * From Win32_USBHub")
            )
            {
                // The hub query runs once up front, and the same results are checked for every
                // device.
                mgmtObjEnumerator = mgmtObjSearcher.Get();
            }

            // Bit 1 only: the registry walk plus the USBFX3 GUID; USBFX_GUID is not added.
            findXPusbGUIDs(1);

            foreach (Guid t in dbcc_classguid)
            {
                USBDevice usbTmp = new RawIOControl(t);

                // The counting object is disposed at once; each index below gets a new object that
                // DeviceList keeps.
                int numOfDevices = usbTmp.DeviceCount();
                usbTmp.Dispose();

                for (int j = 0; j < numOfDevices; j++)
                {
                    // Create the device object from the GUID and the index within the GUID list
                    USBDevice usb = new RawIOControl(t);

                    // Indices that fail to open are skipped without raising any event.
                    if (!usb.Open((byte) j))
                    {
                        continue;
                    }

                    // On fait le lien entre le nom du périphérique et l'objet PNP controller avec la concordance des noms
                    ManagementBaseObject current = null;
                    // All hubs are compared, so when several Descriptions match, the last one is
                    // kept; here it only serves as a presence check.
                    foreach (ManagementBaseObject obj in mgmtObjEnumerator)
                    {
                        if ((string) obj.GetPropertyValue("Description") == usb.FriendlyName)
                        {
                            current = obj;
                        }
                    }

                    // A device with no matching hub Description is not tracked and raises no
                    // event.
                    if (current == null)
                    {
                        continue;
                    }

                    DeviceList.Add(usb);

                    if (this.DeviceInserted != null)
                    {
                        DeviceInserted(this, new DeviceChangedEventArgs() {DeviceName = usb.Name});
                    }
                }
            }
        }

        /// <summary>
        /// True when any tracked device's Name equals "COLORCATCH NANO" exactly, compared
        /// case-sensitively.
        /// </summary>
        public bool isColorcatchConnected()
        {
            return DeviceList.Count(device => device.Name.Equals("COLORCATCH NANO")) > 0;
        }

        // Default constructor, initializes method
        public DeviceDetector()
        {
            // The watchers start before the initial scan, so an arrival during the scan can also
            // trigger arrivalEvent.
            initialize();
            detection();
        }

        #endregion

        #region Methodes d'ajouts / suppressions de détection des périphériques

        private void initialize()
        {
            // WITHIN 2 makes WMI poll for changes every two seconds; the query covers every PnP
            // entity, not only USB ones.
            arrival = new ManagementEventWatcher(
                "SELECT * FROM __InstanceCreationEvent " +
                "WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            arrival.EventArrived += arrivalEvent;
            arrival.Start();

            // Selects only TargetInstance, which removalEvent reads for the DeviceID.
            removal = new ManagementEventWatcher(
                "SELECT TargetInstance FROM __InstanceDeletionEvent " +
                "WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity' ");
            removal.EventArrived += removalEvent;
            removal.Start();
        }

        /// <summary>
        /// Runs for every new PnP entity, not only USB ones. Each run reopens all devices under
        /// every known GUID and appends to DeviceList those whose DeviceId is not already tracked.
        /// </summary>
        private void arrivalEvent(object sender, EventArrivedEventArgs e)
        {
            // Picks up GUIDs of newly installed drivers; ones already known are not added again.
            findXPusbGUIDs(1);

            foreach (Guid t in dbcc_classguid)
            {
                USBDevice usbTmp = new RawIOControl(t);

                int numOfDevices = usbTmp.DeviceCount();
                usbTmp.Dispose();

                for (int j = 0; j < numOfDevices; j++)
                {
                    // Create the device object from the GUID and the index within the GUID list
                    USBDevice usb = new RawIOControl(t);

                    if (!usb.Open((byte) j))
                    {
                        continue;
                    }

                    // Skips devices already tracked by DeviceId and disposes the extra object
                    // opened for them.
                    if (DeviceList.Find(findDevice(usb.DeviceId)) != null)
                    {
                        usb.Dispose();
                        continue;
                    }

                    // On fait le lien entre le nom du périphérique et l'objet PNP controller avec la concordance des noms
                    ManagementBaseObject current = (ManagementBaseObject) e.NewEvent["TargetInstance"];
                    // TargetInstance is the PnP entity that triggered this event, so only a device
                    // whose FriendlyName equals its Caption receives AdditionnalInformation. Other
                    // new devices are still added without it.
                    if (usb.FriendlyName == (string) current.Properties["Caption"].Value)
                    {
                        usb.AdditionnalInformation(current);
                    }

                    DeviceList.Add(usb);

                    if (this.DeviceInserted != null)
                    {
                        DeviceInserted(this, new DeviceChangedEventArgs() {DeviceName = usb.Name});
                    }
                }
            }
        }

        private void removalEvent(object sender, EventArrivedEventArgs e)
        {
            // TargetInstance of the deletion event is the removed PnP entity as it was before
            // removal.
            ManagementBaseObject instance =
                (ManagementBaseObject) e.NewEvent.Properties["TargetInstance"].Value;

            // Get the device ID which is For example "USB\\VID_04B4&PID_1236\\370FF0E80301"
            string deviceID = instance.Properties["DeviceID"].Value.ToString();

            // Recherche du device avec son Id
            USBDevice usb = DeviceList.Find(findDevice(deviceID));
            if (usb != null)
            {
                // Listeners run while the device is still in DeviceList and not yet disposed.
                if (this.DeviceRemoved != null)
                {
                    DeviceRemoved(this, new DeviceChangedEventArgs() {DeviceName = usb.Name});
                }

                // Remove the device object from the list
                DeviceList.Remove(usb);
                usb.Dispose();
            }
            else
            {
                // Any other PnP removal, USB or not, still raises DeviceRemoved, with the literal
                // text "null" as the name.
                if (this.DeviceRemoved != null)
                {
                    DeviceRemoved(this, new DeviceChangedEventArgs() {DeviceName = "null"});
                }
            }
        }

        // Predicate statement to find the correct device in the list
        private static Predicate<USBDevice> findDevice(string id)
        {
            // Captures id and matches by ordinal string equality, so case differences in the ID
            // prevent a match.
            return c => (c.DeviceId == id);
        }

        // Code to locate all of the XPUSB device GUIDs.
        private void findXPusbGUIDs(byte choice)
        {
            // choice is a bit mask: bit 1 walks the registry and adds the USBFX3 GUID, bit 2 adds
            // USBFX_GUID.
            if ((choice & 1) == 1)
            {
                // First open the USB enum key, and enumerate through the subkeys
                using (var usb_enum =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB")
                )
                {
                    // Returning here also skips adding USBFX3_GUID at the end, leaving
                    // dbcc_classguid as it was.
                    if (usb_enum == null) return;
                    string[] usb_enums = usb_enum.GetSubKeyNames();
                    // Walks Enum\USB two levels deep: one subkey per device ID, then one per
                    // instance.
                    foreach (string t in usb_enums)
                    {
                        RegistryKey sub;
                        try
                        {
                            sub = usb_enum.OpenSubKey(t);
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                        if (sub != null)
                        {
                            string[] sub_keys = sub.GetSubKeyNames();
                            foreach (string t1 in sub_keys)
                            {
                                RegistryKey loc;
                                try
                                {
                                    loc = sub.OpenSubKey(t1);
                                }
                                catch (Exception)
                                {
                                    throw;
                                }

                                if (loc == null)
                                {
                                    continue;
                                }

                                // Driver is read as a class key name, a backslash and an instance
                                // subkey name. The four characters after the last backslash pick
                                // the instance subkey under the fixed class key below.
                                string driver = loc.GetValue("Driver") as string;
                                if (driver != null)
                                {
                                    int slashPos = driver.LastIndexOf("\\", StringComparison.Ordinal);
                                    // A Driver value with fewer than four characters after its
                                    // last backslash makes Substring throw. The "{0:4}" format
                                    // applied to a string leaves it unchanged.
                                    if (slashPos > 0)
                                    {
                                        // Open the driver key, find the driver name
                                        string driverName = string.Format("{0:4}", driver.Substring(slashPos + 1, 4));

                                        // Now open up the driver key in the system enum tree and look for the XXXBase driver
                                        RegistryKey system_enum =
                                            Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                                                "SYSTEM\\CurrentControlSet\\Control\\Class\\{36FC9E60-C465-11CF-8056-444553540000}\\" +
                                                driverName);
                                        // The instance counts only if its key has a DriverBase
                                        // value or, failing that, an NTMPDriver value. The
                                        // DriverGUID then comes from the device's Device
                                        // Parameters key.
                                        if (system_enum != null)
                                        {
                                            string driverbase = system_enum.GetValue("DriverBase") as string ??
                                                                system_enum.GetValue("NTMPDriver") as string;
                                            if (driverbase != null)
                                            {
                                                // SUCCESS!  This device is using one of the XXXBase drivers.  Now get the driver GUID value for this device
                                                RegistryKey device_parms = loc.OpenSubKey("Device Parameters");
                                                if (device_parms != null)
                                                {
                                                    string guid = device_parms.GetValue("DriverGUID") as string;
                                                    Guid dguid = Guid.Empty;
                                                    if (guid != null)
                                                    {
                                                        // parseGUID turns malformed text into Guid.Empty,
                                                        // which is skipped below.
                                                        dguid = parseGUID(guid);
                                                    }

                                                    // Finally, add the DriverGUID value for this device to the list
                                                    if (!dguid.Equals(Guid.Empty))
                                                    {
                                                        // Linear duplicate check; the GUID is added only if
                                                        // no stored Guid equals it.
                                                        bool notFound = true;
                                                        foreach (Guid g in dbcc_classguid) notFound &= !dguid.Equals(g);
                                                        if (notFound) dbcc_classguid.Add(dguid);
                                                    }

                                                    device_parms.Close();
                                                }
                                            }

                                            system_enum.Close();
                                        }
                                        // The same driver-key lookup is repeated under the
                                        // USBLOC_GUID class key, so a device can contribute its
                                        // DriverGUID from either class; duplicates are still
                                        // filtered.
                                        if (!RawIOControl.USBLOC_GUID.Equals(0))
                                        {
                                            RegistryKey system_enum2 =
                                                Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                                                    "SYSTEM\\CurrentControlSet\\Control\\Class\\{" +
                                                    RawIOControl.USBLOC_GUID + "}\\" + driverName);
                                            if (system_enum2 != null)
                                            {
                                                string driverbase = system_enum2.GetValue("DriverBase") as string ??
                                                                    system_enum2.GetValue("NTMPDriver") as string;
                                                if (driverbase != null)
                                                {
                                                    // SUCCESS!  This device is using one of the XXXBase drivers.  Now get the driver GUID value for this device
                                                    RegistryKey device_parms = loc.OpenSubKey("Device Parameters");
                                                    if (device_parms != null)
                                                    {
                                                        string guid = device_parms.GetValue("DriverGUID") as string;
                                                        Guid dguid = Guid.Empty;
                                                        if (guid != null)
                                                        {
                                                            dguid = parseGUID(guid);
                                                        }

                                                        // Finally, add the DriverGUID value for this device to the list
                                                        if (!dguid.Equals(Guid.Empty))
                                                        {
                                                            bool notFound = true;
                                                            foreach (Guid g in dbcc_classguid) notFound &= !dguid.Equals(g);
                                                            if (notFound) dbcc_classguid.Add(dguid);
                                                        }

                                                        device_parms.Close();
                                                    }
                                                }

                                                system_enum2.Close();
                                            }
                                        }
                                        
                                        }
                                }

                                // loc is closed whether or not a GUID was found.
                                loc.Close();
                            }

                            sub.Close();
                        }
                    }

                    // Close out the USB Enum registry key
                    usb_enum.Close();
                }
            }


            // Both calls in this class pass 1, so this branch does not run. Unlike the other adds,
            // this one has no duplicate check.
            if ((choice & 2) == 2)
            {
                dbcc_classguid.Add(RawIOControl.USBFX_GUID);
            }

            if ((choice & 1) == 1)
            {
                // Adds USBFX3_GUID once even when the registry yields no GUIDs, so scans try that
                // GUID after every completed registry walk.
                bool notFound = true;
                foreach (Guid g in dbcc_classguid) notFound &= !RawIOControl.USBFX3_GUID.Equals(g);
                if (notFound) dbcc_classguid.Add(RawIOControl.USBFX3_GUID);
            }
        }

        /// <summary>
        /// Accepts any text the Guid constructor understands; malformed text gives Guid.Empty
        /// instead of an exception.
        /// </summary>
        private static Guid parseGUID(string guid)
        {
            try
            {
                var newGuid = new Guid(guid);
                return newGuid;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Stops both watchers first, then detaches the handlers and disposes the watchers.
        /// </summary>
        public void Dispose()
        {
            this.arrival.Stop();
            this.removal.Stop();

            this.arrival.EventArrived -= this.arrivalEvent;
            this.removal.EventArrived -= this.removalEvent;

            // Replaces DeviceList with an empty list; code holding the old list keeps its entries.
            DeviceList = new List<USBDevice>();

            this.arrival.Dispose();
            this.removal.Dispose();
        }

        #endregion
    }
}
