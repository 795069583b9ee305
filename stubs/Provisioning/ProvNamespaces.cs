// Stand-in for the MPF namespace registration object (interop.provnamespaces): it writes namespaces, their schemas
// and procedures into the configuration database that the MPF client's registry values name.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;
using Microsoft.Win32;

namespace interop.provnamespaces
{
    public class ProvNamespacesClass
    {
        public void AddNamespacesFromFile(string bstrFile)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(bstrFile);
            AddNamespaces(document);
        }

        public void AddNamespacesFromString(string bstrNamespaces)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(bstrNamespaces);
            AddNamespaces(document);
        }

        /// <summary>Registers one namespace element, or each under a namespaces element, for the client's site.</summary>
        private static void AddNamespaces(XmlDocument document)
        {
            List<XmlElement> namespaces = new List<XmlElement>();
            XmlElement root = document.DocumentElement;
            if (root.Name == "namespaces")
            {
                namespaces.AddRange(Children(root, "namespace"));
            }
            else if (root.Name == "namespace")
            {
                namespaces.Add(root);
            }
            if (namespaces.Count == 0)
            {
                throw new ArgumentException("The document holds no MPF namespace.");
            }

            using (RegistryKey client = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Provisioning"))
            using (SqlConnection connection = new SqlConnection(string.Format(CultureInfo.InvariantCulture,
                "Data Source={0};Initial Catalog={1};Integrated Security=True",
                client.GetValue("Configuration Server"), client.GetValue("Configuration Database"))))
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    foreach (XmlElement mpfNamespace in namespaces)
                    {
                        AddNamespace(transaction, (string)client.GetValue("Site"), mpfNamespace);
                    }
                    transaction.Commit();
                }
            }
        }

        private static void AddNamespace(SqlTransaction transaction, string siteName, XmlElement mpfNamespace)
        {
            string name = mpfNamespace.GetAttribute("name");
            if (name.Length == 0)
            {
                throw new ArgumentException("A namespace has no name.");
            }

            object earlier = Execute(transaction, "SELECT NamespaceID FROM Namespace WHERE NamespaceName = @Name", "@Name", name);
            if (earlier != null)
            {
                SqlCommand remove = new SqlCommand("maps_RemoveNamespace", transaction.Connection, transaction);
                remove.CommandType = CommandType.StoredProcedure;
                remove.Parameters.AddWithValue("@NamespaceID", earlier);
                remove.ExecuteNonQuery();
            }

            object id = Execute(transaction, "SELECT COALESCE(MAX(NamespaceID), 0) + 1 FROM Namespace");
            Execute(transaction,
                "INSERT INTO Namespace (NamespaceID, NamespaceName, Version, ProviderSource, Description) VALUES (@NamespaceID, @Name, @Version, @ProviderSource, @Description)",
                "@NamespaceID", id, "@Name", name, "@Version", int.Parse(mpfNamespace.GetAttribute("version"), CultureInfo.InvariantCulture),
                "@ProviderSource", Attribute(mpfNamespace, "providerSource"), "@Description", Attribute(mpfNamespace, "description"));
            Execute(transaction, "INSERT INTO SiteNamespaces (SiteName, NamespaceID) VALUES (@SiteName, @NamespaceID)", "@SiteName", siteName, "@NamespaceID", id);

            foreach (XmlElement schema in Children(mpfNamespace, "schema"))
            {
                Execute(transaction, "INSERT INTO XmlSchema (NamespaceID, SchemaName, SchemaXML) VALUES (@NamespaceID, @Name, @SchemaXml)",
                    "@NamespaceID", id, "@Name", schema.GetAttribute("name"), "@SchemaXml", "<Schema>" + schema.InnerXml.Trim() + "</Schema>");
            }

            foreach (XmlElement procedure in Children(mpfNamespace, "procedure"))
            {
                string content = procedure.InnerXml.Trim();
                Execute(transaction,
                    "INSERT INTO ProcDefinition (NamespaceID, ProcedureName, InvokeXml, Description, InputSchema, OutputSchema) VALUES (@NamespaceID, @Name, @InvokeXml, @Description, @InputSchema, @OutputSchema)",
                    "@NamespaceID", id, "@Name", procedure.GetAttribute("name"),
                    "@InvokeXml", content.Length == 0 ? (object)DBNull.Value : "<invokeXml>" + content + "</invokeXml>",
                    "@Description", Attribute(procedure, "description"), "@InputSchema", Attribute(procedure, "inputSchema"),
                    "@OutputSchema", Attribute(procedure, "outputSchema"));
            }
        }

        /// <summary>Runs one statement with its parameters given as name, value pairs; returns the first value it selects.</summary>
        private static object Execute(SqlTransaction transaction, string sql, params object[] parameters)
        {
            using (SqlCommand command = new SqlCommand(sql, transaction.Connection, transaction))
            {
                for (int i = 0; i < parameters.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                }
                return command.ExecuteScalar();
            }
        }

        private static object Attribute(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? (object)element.GetAttribute(name) : DBNull.Value;
        }

        private static IEnumerable<XmlElement> Children(XmlElement parent, string name)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.Name == name)
                {
                    yield return (XmlElement)child;
                }
            }
        }
    }
}
