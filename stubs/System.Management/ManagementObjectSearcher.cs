// Stand-in for WMI's System.Management. It answers queries from the repository folder named by the
// environment variable WMI_REPOSITORY: the class Class of the namespace root\Name is read from the file
// root/name/Class.txt, one instance a line as Property=Value pairs separated by ';'.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObjectSearcher
    {
        private readonly string scope;

        private readonly ObjectQuery query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            query = new ObjectQuery(queryString);
        }

        public ManagementObjectSearcher(ObjectQuery query)
        {
            scope = "root\\cimv2";
            this.query = query;
        }

        /// <summary>
        /// Reads the queried class anew at each call, keeping only the selected properties.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            // Only the form SELECT list FROM Class is accepted; a WHERE clause, which WQL allows,
            // fails here as an invalid query.
            Match match = Regex.Match(query.QueryString, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ManagementException("Invalid query");

            string repository = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(repository))
                throw new ManagementException("WMI_REPOSITORY is not set");

            string folder = Path.Combine(repository, scope.ToLowerInvariant().Replace('\\', '/'));
            if (!Directory.Exists(folder))
                throw new ManagementException("Invalid namespace");

            string file = Path.Combine(folder, match.Groups[2].Value + ".txt");
            if (!File.Exists(file))
                throw new ManagementException("Invalid class");

            string[] selected = match.Groups[1].Value.Split(',').Select(name => name.Trim()).ToArray();
            List<ManagementObject> instances = new List<ManagementObject>();
            foreach (string line in File.ReadAllLines(file).Where(line => line.Trim().Length > 0))
            {
                Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string pair in line.Split(';'))
                {
                    int equals = pair.IndexOf('=');
                    string name = equals > 0 ? pair.Substring(0, equals).Trim() : "";
                    if (name.Length > 0 && (selected[0] == "*" || selected.Contains(name, StringComparer.OrdinalIgnoreCase)))
                        properties[name] = pair.Substring(equals + 1);
                }
                instances.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(instances);
        }
    }
}
