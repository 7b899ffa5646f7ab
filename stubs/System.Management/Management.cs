// Stand-in for System.Management (WMI), whose Mono build throws NotImplementedException:
// answers Win32_ComputerSystemProduct with the SMBIOS serial number that Linux shows in
// /sys/class/dmi/id/product_serial, or in the folder that DMI_ID_PATH names.
using System;
using System.IO;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObjectSearcher
    {
        private readonly SelectQuery query;

        public ManagementObjectSearcher(SelectQuery query)
        {
            this.query = query;
        }

        public ManagementObject[] Get()
        {
            // Unlike WMI, which runs any WQL query and fills every property, this stub answers
            // only Win32_ComputerSystemProduct queries, with IdentifyingNumber alone.
            if (!query.QueryString.EndsWith(" from Win32_ComputerSystemProduct", StringComparison.OrdinalIgnoreCase))
            {
                return new ManagementObject[0];
            }
            string file = Path.Combine(Environment.GetEnvironmentVariable("DMI_ID_PATH") ?? "/sys/class/dmi/id", "product_serial");
            string serial = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
            return new[] { new ManagementObject { Properties = new[] { new PropertyData { Name = "IdentifyingNumber", Value = serial } } } };
        }
    }

    public class ManagementObject
    {
        public PropertyData[] Properties { get; set; }
    }

    public class PropertyData
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }
}
