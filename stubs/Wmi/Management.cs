// Stand-in for WMI (System.Management), which Mono leaves unimplemented: only the members SysInfo
// calls. It answers the Win32_LogicalDisk DriveType=3 query from this machine's fixed drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class SelectQuery
    {
        public string QueryString { get; private set; }

        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string deviceId)
        {
            properties["DeviceID"] = deviceId;
        }

        public object this[string propertyName]
        {
            // Only DeviceID is set, so any other property name throws KeyNotFoundException here,
            // where WMI throws ManagementException for an unknown name and also fills the disk's
            // other properties.
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        readonly SelectQuery query;

        public ManagementObjectSearcher(SelectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            string q = query.QueryString.ToLowerInvariant().Replace(" ", "");
            // Any other WQL query throws here, where WMI would run it.
            if (!q.Contains("fromwin32_logicaldisk") || !q.Contains("drivetype=3"))
                throw new NotSupportedException("Query not served by the WMI stand-in: " + query.QueryString);
            return new ManagementObjectCollection(DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Fixed)
                .Select(d => new ManagementObject(d.Name.TrimEnd(Path.DirectorySeparatorChar)))
                .ToList());
        }
    }
}
