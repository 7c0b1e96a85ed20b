// Stand-in for WMI's System.Management: the instances a ManagementObjectSearcher returns.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// Values come back as the file's text, where System.Management gives typed values such as
        /// UInt64; this stub's indexer also has no setter.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!properties.TryGetValue(propertyName, out value))
                    throw new ManagementException("Not found: " + propertyName);
                return value;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
