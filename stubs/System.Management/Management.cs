// Stand-in for Windows' WMI service, for machines whose System.Management does not work (Mono).
// It holds only the members that Install_Printer calls. Each machine is a folder under the folder
// that WMI_STORE names (default: "wmi" in the working folder): this machine is that folder itself,
// a scope "\\server\root\cimv2" is its subfolder "server". A machine's drivers.txt lists its
// installed printer drivers, one a line; each printer is a file named by its DeviceID, one
// "Name=value" line for each property that was set.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ManagementScope
    {
        internal readonly string Folder;

        public ManagementScope(string path, ConnectionOptions options)
        {
            string store = Environment.GetEnvironmentVariable("WMI_STORE");
            this.Folder = string.IsNullOrEmpty(store) ? "wmi" : store;
            if (path.StartsWith("\\\\"))
                this.Folder = Path.Combine(this.Folder, path.Substring(2).Split('\\')[0]);
        }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
        }
    }

    public class ObjectGetOptions
    {
    }

    public class ManagementClass
    {
        private readonly ManagementScope scope;

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            this.scope = scope ?? new ManagementScope("root\\cimv2", null);
        }

        public ManagementObject CreateInstance()
        {
            return new ManagementObject(this.scope.Folder);
        }
    }

    public class ManagementObject
    {
        private readonly string folder;
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(string folder)
        {
            this.folder = folder;
        }

        public object this[string propertyName]
        {
            set { this.properties[propertyName] = value; }
        }

        public void Put(PutOptions options)
        {
            string drivers = Path.Combine(this.folder, "drivers.txt");
            if (!File.Exists(drivers) || Array.IndexOf(File.ReadAllLines(drivers), this.properties["DriverName"]) < 0)
                throw new InvalidOperationException("The printer driver is unknown.");

            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> property in this.properties)
                lines.Add(property.Key + "=" + property.Value);
            File.WriteAllLines(Path.Combine(this.folder, (string)this.properties["DeviceID"]), lines);
        }
    }

    public class PutOptions
    {
        public PutType Type { get; set; }
    }

    public enum PutType
    {
        UpdateOrCreate
    }
}
