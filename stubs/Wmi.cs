// Stand-in for System.Management's WMI classes (WMI is a Windows service; Mono's System.Management throws
// NotImplementedException). Only the members FunctionController calls, reporting what Linux exposes:
//   WIN32_BaseBoard.SerialNumber: /sys/class/dmi/id/board_serial (readable by root only), "" when missing or unreadable.
//   Win32_Processor.ProcessorId: from the first processor in /proc/cpuinfo, the values of "cpu family", "model",
//     "stepping" (x86: the CPUID signature) or else "CPU implementer", "CPU part", "CPU revision" (arm64: the MIDR
//     fields), each as upper-case hex of at least two digits, joined; "" when none is there.
//   Win32_NetworkAdapterConfiguration: one per /sys/class/net/* interface, IPEnabled = operstate "up",
//     MacAddress = its address file, upper-case.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string name;

        public ManagementClass(string path)
        {
            name = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> list = new List<ManagementObject>();
            if (name.Equals("Win32_BaseBoard", StringComparison.OrdinalIgnoreCase))
                list.Add(new ManagementObject("SerialNumber", Read("/sys/class/dmi/id/board_serial")));
            else if (name.Equals("Win32_Processor", StringComparison.OrdinalIgnoreCase))
                list.Add(new ManagementObject("ProcessorId", ProcessorId()));
            else if (name.Equals("Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase))
                foreach (string dir in Directory.GetDirectories("/sys/class/net").OrderBy(d => d))
                {
                    ManagementObject mo = new ManagementObject("IPEnabled", Read(dir + "/operstate") == "up");
                    mo.Properties["MacAddress"] = new PropertyData(Read(dir + "/address").ToUpperInvariant());
                    list.Add(mo);
                }
            else
                throw new NotSupportedException(name);
            return new ManagementObjectCollection(list);
        }

        private static string Read(string file)
        {
            try { return File.ReadAllText(file).Trim(); }
            catch (Exception) { return ""; }
        }

        private static string ProcessorId()
        {
            Dictionary<string, string> cpu = new Dictionary<string, string>();
            foreach (string line in Read("/proc/cpuinfo").Split('\n').TakeWhile(l => l.Trim() != ""))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) cpu[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string[] keys = cpu.ContainsKey("cpu family") ? new[] { "cpu family", "model", "stepping" } : new[] { "CPU implementer", "CPU part", "CPU revision" };
            string id = "";
            foreach (string k in keys.Where(cpu.ContainsKey))
                id += (cpu[k].StartsWith("0x") ? Convert.ToInt64(cpu[k].Substring(2), 16) : Convert.ToInt64(cpu[k])).ToString("X2");
            return id;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        public readonly Dictionary<string, PropertyData> Properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string name, object value)
        {
            Properties[name] = new PropertyData(value);
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }
    }

    public class PropertyData
    {
        public object Value { get; private set; }

        internal PropertyData(object value)
        {
            Value = value;
        }
    }
}
