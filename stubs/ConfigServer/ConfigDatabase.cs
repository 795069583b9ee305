// The MPF configuration database's tables and stored procedures, as the add-in's SQL names them, kept in SQLite.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace ConfigServer
{
    internal static class ConfigDatabase
    {
        /// <summary>The stored procedures that the add-in and the MPF client call, as SQL on the tables.</summary>
        internal static readonly Dictionary<string, string> StoredProcedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "maps_GetAllSiteName", "SELECT SiteName FROM Site ORDER BY SiteName" },
            {
                "maps_RemoveNamespace",
                "DELETE FROM SiteNamespaces WHERE NamespaceID = @NamespaceID; DELETE FROM XmlSchema WHERE NamespaceID = @NamespaceID; " +
                "DELETE FROM ProcDefinition WHERE NamespaceID = @NamespaceID; DELETE FROM Namespace WHERE NamespaceID = @NamespaceID"
            },
            {
                // column 0 the procedure's name, 3 and 4 its input and output schema, 6 its invokeXml, 14 its description
                "maps_FetchProcedures",
                "SELECT p.ProcedureName, p.NamespaceID, n.NamespaceName, inSchema.SchemaXML AS InputSchemaXML, outSchema.SchemaXML AS OutputSchemaXML, " +
                "p.InputSchema, p.InvokeXml, p.OutputSchema, NULL AS Unused8, NULL AS Unused9, NULL AS Unused10, NULL AS Unused11, " +
                "NULL AS Unused12, NULL AS Unused13, p.Description FROM ProcDefinition p JOIN Namespace n ON n.NamespaceID = p.NamespaceID " +
                "LEFT OUTER JOIN XmlSchema inSchema ON inSchema.NamespaceID = p.NamespaceID AND inSchema.SchemaName = p.InputSchema " +
                "LEFT OUTER JOIN XmlSchema outSchema ON outSchema.NamespaceID = p.NamespaceID AND outSchema.SchemaName = p.OutputSchema " +
                "WHERE p.NamespaceID = @NamespaceID ORDER BY p.ProcedureName"
            },
        };

        private const string Schema =
            "CREATE TABLE IF NOT EXISTS Site (SiteName TEXT NOT NULL PRIMARY KEY);" +
            "CREATE TABLE IF NOT EXISTS Namespace (NamespaceID INTEGER NOT NULL PRIMARY KEY, NamespaceName TEXT NOT NULL UNIQUE, " +
            "Version INTEGER, ProviderSource TEXT, Description TEXT);" +
            "CREATE TABLE IF NOT EXISTS SiteNamespaces (SiteName TEXT NOT NULL, NamespaceID INTEGER NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS ProcDefinition (NamespaceID INTEGER NOT NULL, ProcedureName TEXT NOT NULL, InvokeXml TEXT, " +
            "Description TEXT, InputSchema TEXT, OutputSchema TEXT);" +
            "CREATE TABLE IF NOT EXISTS XmlSchema (NamespaceID INTEGER NOT NULL, SchemaName TEXT NOT NULL, SchemaXML TEXT);";

        internal static SqliteConnection Open(string databaseFile)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + databaseFile);
            connection.Open();
            return connection;
        }

        /// <summary>Creates the tables that the database file lacks, and records the site.</summary>
        internal static void Create(string databaseFile, string site)
        {
            using (SqliteConnection connection = Open(databaseFile))
            using (SqliteCommand command = new SqliteCommand(Schema + "INSERT OR IGNORE INTO Site (SiteName) VALUES (@Site)", connection))
            {
                command.Parameters.Add(new SqliteParameter("@Site", site));
                command.ExecuteNonQuery();
            }
        }
    }
}
