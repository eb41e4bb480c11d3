// Stand-in for WMI (System.Management), which mono can't run: only the members DeviceDetector and
// the CyUSB stand-in call. Plug and Play entities present on the machine are reported to it by the
// simulated USB bus of the CyUSB stand-in (PnpEntities.Arrive/Leave); a search for Win32_USBHub
// lists them, and watchers of __InstanceCreationEvent / __InstanceDeletionEvent on Win32_PnPEntity
// get their arrival and removal on a thread of their own, as WMI delivers them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace System.Management
{
    /// <summary>The Plug and Play entities present, as the hardware side reports them.</summary>
    internal static class PnpEntities
    {
        private static readonly List<ManagementBaseObject> present = new List<ManagementBaseObject>();
        internal static event Action<string, ManagementBaseObject> Changed;

        /// <summary>A device appears; properties such as DeviceID, Caption, Description.</summary>
        internal static void Arrive(IDictionary<string, object> properties)
        {
            var entity = new ManagementBaseObject(properties);
            lock (present) present.Add(entity);
            Changed?.Invoke("__InstanceCreationEvent", entity);
        }

        internal static void Leave(string deviceId)
        {
            ManagementBaseObject entity;
            lock (present)
            {
                entity = present.FirstOrDefault(e => (string) e["DeviceID"] == deviceId);
                present.Remove(entity);
            }
            if (entity != null) Changed?.Invoke("__InstanceDeletionEvent", entity);
        }

        internal static List<ManagementBaseObject> Present()
        {
            lock (present) return present.ToList();
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        private readonly IDictionary<string, object> values;

        internal PropertyDataCollection(IDictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData { Value = values[propertyName] }; }
        }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(IDictionary<string, object> properties)
        {
            Properties = new PropertyDataCollection(new Dictionary<string, object>(properties));
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return this[propertyName];
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Answers "Select * From Win32_USBHub" with the USB devices present.</summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var objects = query.IndexOf("Win32_USBHub", StringComparison.OrdinalIgnoreCase) >= 0
                ? PnpEntities.Present()
                : new List<ManagementBaseObject>();
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>Watches the event class its query names (creation or deletion of a PnP entity);
    /// events reach EventArrived in order, on a thread other than the caller's.</summary>
    public class ManagementEventWatcher : IDisposable
    {
        private readonly string eventClass;
        private Task delivered = Task.FromResult(0);
        private bool started;

        public ManagementEventWatcher(string query)
        {
            eventClass = query.Contains("__InstanceDeletionEvent") ? "__InstanceDeletionEvent" : "__InstanceCreationEvent";
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            if (!started) PnpEntities.Changed += OnChanged;
            started = true;
        }

        public void Stop()
        {
            PnpEntities.Changed -= OnChanged;
            started = false;
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnChanged(string kind, ManagementBaseObject entity)
        {
            if (kind != eventClass) return;
            var newEvent = new ManagementBaseObject(new Dictionary<string, object> { { "TargetInstance", entity } });
            lock (this)
                delivered = delivered.ContinueWith(t => EventArrived?.Invoke(this, new EventArrivedEventArgs(newEvent)));
        }
    }
}
