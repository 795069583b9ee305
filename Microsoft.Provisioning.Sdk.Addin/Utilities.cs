/*
 * Gives the add-in static helpers for reading and changing a provisioning configuration database
 * and for building indented sample request XML. Connection settings come first from the
 * development environment's options page and then from local machine registry values.
 * GetMpfConfigDbConnectionString joins the server and database into an integrated-security
 * connection string, and each database helper opens its own connection from it. Reads use SQL text
 * with parameters or stored procedures and map nullable columns to empty strings or -1. Several
 * helpers swallow exceptions and return an empty or partial list, null or false. The sample
 * request builders escape names, can embed XML generated from an input schema, and indent the
 * result using the XML editor settings stored in the current user registry.
 */
using System;
using System.Xml;
using System.Data;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.Win32;
using EnvDTE;
using interop.provnamespaces;
using Microsoft.Provisioning.Sdk.Addin.SchemaSample;
using Microsoft.VisualStudio.CommandBars;
using System.Globalization;

namespace Microsoft.Provisioning.Sdk.Addin
{
    internal static class Utilities
    {
        #region Registry utilities
        /// <summary>
        /// Returns the configuration server value, or an empty string when the key is missing;
        /// GetValue's empty-string default already covers a missing value, so the null check below
        /// only fires for a missing key.
        /// </summary>
        internal static string GetMpfClientMpfServer()
        {
            RegistryKey clientKey = Registry.LocalMachine.OpenSubKey(SdkConstants.RegistryMpfProvisioningRoot);
            object value = clientKey == null ? null : clientKey.GetValue(SdkConstants.RegistryMpfClientServerKeyName, string.Empty);

            if (value == null)
            {
                return string.Empty;
            }

            return value.ToString();
        }

        /// <summary>
        /// Same lookup as GetMpfClientMpfServer but for the configuration database value name; a
        /// missing key or value gives an empty string.
        /// </summary>
        internal static string GetMpfClientConfigDatabase()
        {
            RegistryKey clientKey = Registry.LocalMachine.OpenSubKey(SdkConstants.RegistryMpfProvisioningRoot);
            object value = clientKey == null ? null : clientKey.GetValue(SdkConstants.RegistryMpfClientConfigDbKeyName, string.Empty);

            if (value == null)
            {
                return string.Empty;
            }

            return value.ToString();
        }


        /// <summary>
        /// Registry-only site name lookup, used by the overload below when the options page gives
        /// nothing.
        /// </summary>
        internal static string GetMpfSiteName()
        {
            RegistryKey clientKey = Registry.LocalMachine.OpenSubKey(SdkConstants.RegistryMpfProvisioningRoot);
            object value = clientKey == null ? null : clientKey.GetValue(SdkConstants.RegistryMpfSiteNameKeyName, string.Empty);

            if (value == null)
            {
                return string.Empty;
            }

            return value.ToString();
        }

        /// <summary>
        /// Prefers the site name stored on the environment's options page; a null or empty value,
        /// or any exception while reaching the page or item, falls back to the registry value.
        /// </summary>
        internal static string GetMpfSiteName(DTE applicationObject)
        {
            string retval = string.Empty;

            try
            {
                // The cast throws if the item holds a non-string value, which lands in the catch
                // and uses the registry instead.
                retval = (string)applicationObject.Properties[SdkConstants.OptionsMpsCategoryName, SdkConstants.OptionsMpsGeneralPage].Item(SdkConstants.OptionsSiteNameKey).Value;
                if (retval == null || retval.Length == 0)
                {
                    retval = GetMpfSiteName();
                }
            }
            catch (Exception)
            {
                retval = GetMpfSiteName();
            }

            return retval;
        }

        /// <summary>
        /// Resolves server and database separately, each from the options page first and then from
        /// the registry, and builds a connection string only when both are non-empty; otherwise it
        /// returns an empty string. For example, server S and database D give "Data
        /// Source=S;Initial Catalog=D;Integrated Security=True".
        /// </summary>
        internal static string GetMpfConfigDbConnectionString(DTE applicationObject)
        {
            string mpfServer = string.Empty;
            string mpfConfigDb = string.Empty;
            try
            {
                mpfServer = (string)applicationObject.Properties[SdkConstants.OptionsMpsCategoryName, SdkConstants.OptionsMpsGeneralPage].Item(SdkConstants.OptionsConfigurationServerKey).Value;
                if (mpfServer == null || mpfServer.Length == 0)
                {
                    mpfServer = GetMpfClientMpfServer();
                }
                mpfConfigDb = (string)applicationObject.Properties[SdkConstants.OptionsMpsCategoryName, SdkConstants.OptionsMpsGeneralPage].Item(SdkConstants.OptionsConfigurationDatabaseKey).Value;
                if (mpfConfigDb == null || mpfConfigDb.Length == 0)
                {
                    mpfConfigDb = GetMpfClientConfigDatabase();
                }
            }
            catch (Exception)
            {
                // If reading the options throws part way, a server already taken from the options
                // is kept and only the values still empty are filled from the registry.
                if (mpfServer == null || mpfServer.Length == 0)
                {
                    mpfServer = GetMpfClientMpfServer();
                }
                if (mpfConfigDb == null || mpfConfigDb.Length == 0)
                {
                    mpfConfigDb = GetMpfClientConfigDatabase();
                }
            }
            if (mpfServer != null && mpfServer.Length > 0 && mpfConfigDb != null && mpfConfigDb.Length > 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "Data Source={0};Initial Catalog={1};Integrated Security=True", mpfServer, mpfConfigDb);
            }
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Runs the site-listing stored procedure and collects the first column of each row. Any
        /// exception is swallowed, including the one Open throws for an empty connection string, so
        /// the caller gets the names read so far, possibly none.
        /// </summary>
        internal static List<string> GetRegisteredMpfSiteNames(DTE applicationObject)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            List<string> retval = new List<string>();
            try
            {
                cn = new SqlConnection(GetMpfConfigDbConnectionString(applicationObject));
                cmd = new SqlCommand("maps_GetAllSiteName", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cn.Open();

                reader = cmd.ExecuteReader(CommandBehavior.SingleResult);
                while (reader.Read())
                {
                    // GetString throws on a NULL name, which ends the loop through the empty catch
                    // with the names gathered before it.
                    retval.Add(reader.GetString(0));
                }
            }
            catch
            {
            }
            finally
            {
                // Closes the reader before the connection; both checks allow for a failure that
                // happened before either was created or opened.
                if (reader != null && reader.IsClosed == false)
                {
                    reader.Close();
                }
                if (cn != null && cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                reader = null;
                cmd = null;
                cn = null;
            }
            return retval;
        }

        /// <summary>
        /// Calls the namespace removal stored procedure with the id as its only parameter and
        /// returns false if anything throws, including connecting; the connection is closed and the
        /// command disposed either way.
        /// </summary>
        internal static bool RemoveNamespace(DTE applicationObject, int namespaceId)
        {
            SqlConnection cn = null;
            SqlCommand cmd = null;
            bool retval = true;

            try
            {
                cn = new SqlConnection(GetMpfConfigDbConnectionString(applicationObject));
                cmd = new SqlCommand("maps_RemoveNamespace", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter namespaceIdParam = new SqlParameter("NamespaceID", DbType.Int32);
                namespaceIdParam.Value = namespaceId;
                cmd.Parameters.Add(namespaceIdParam);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
            catch
            {
                retval = false;
            }
            finally
            {
                if (cn != null && cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                cn = null;
            }

            return retval;
        }

        /// <summary>
        /// Deletes a procedure definition and the input and output schema rows it names, all in one
        /// transaction, so either every delete commits or the rollback undoes them. Opening the
        /// connection and beginning the transaction sit outside the try, so failures there
        /// propagate to the caller instead of returning false.
        /// </summary>
        internal static bool RemoveProcedure(DTE applicationObject, int namespaceId, string procedureName)
        {
            bool isSuccessful = true;
            // The namespace id is an int written into the SQL text with the invariant culture,
            // while procedure and schema names travel as parameters.
            string getSchemaNamesSqlCommand = string.Format(CultureInfo.InvariantCulture, "SELECT InputSchema, OutputSchema FROM ProcDefinition WHERE NamespaceID={0} AND ProcedureName=@ProcedureName", namespaceId.ToString(CultureInfo.InvariantCulture));
            // Kept with its {0} placeholder and formatted with the namespace id just before each
            // schema delete.
            string deleteSchemaSqlCommand = "DELETE FROM XmlSchema WHERE NamespaceID={0} and SchemaName=@SchemaName";
            string deleteProcSqlCommand = string.Format(CultureInfo.InvariantCulture, "DELETE FROM ProcDefinition WHERE NamespaceID={0} AND ProcedureName=@ProcedureName", namespaceId.ToString(CultureInfo.InvariantCulture));
            string inputSchemaName = string.Empty;
            string outputSchemaName = string.Empty;

            using (SqlConnection cn = new SqlConnection(GetMpfConfigDbConnectionString(applicationObject)))
            {
                cn.Open();
                SqlCommand cmd = cn.CreateCommand();
                SqlTransaction removeProcTransaction = cn.BeginTransaction("MpfSdkRemoveProcedure");
                cmd.Connection = cn;
                cmd.Transaction = removeProcTransaction;
                try
                {
                    // Both parameters are added once and shared by every statement run on this
                    // command; only the schema name value is swapped before each schema delete. A
                    // null procedure name is sent as an empty string.
                    cmd.Parameters.Add("@ProcedureName", SqlDbType.NVarChar).Value = procedureName ?? string.Empty;
                    SqlParameter schemaNameParam = cmd.Parameters.Add("@SchemaName", SqlDbType.NVarChar);
                    schemaNameParam.Value = string.Empty;

                    cmd.CommandText = getSchemaNamesSqlCommand;
                    // If several rows match, the last row's schema names win; with no matching row
                    // both names stay empty and no schema is deleted.
                    SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleResult);
                    while (reader.Read())
                    {
                        inputSchemaName = (!reader.IsDBNull(0) ? reader.GetString(0) : string.Empty);
                        outputSchemaName = (!reader.IsDBNull(1) ? reader.GetString(1) : string.Empty);
                    }
                    // The reader has to be closed before the same connection can run the delete
                    // commands.
                    reader.Close();

                    // A schema is deleted only when its name is non-empty, so a procedure without
                    // an input or output schema skips that delete.
                    if (inputSchemaName != null && inputSchemaName.Length > 0)
                    {
                        cmd.CommandText = string.Format(CultureInfo.InvariantCulture, deleteSchemaSqlCommand, namespaceId.ToString(CultureInfo.InvariantCulture));
                        schemaNameParam.Value = inputSchemaName;
                        cmd.ExecuteNonQuery();
                    }

                    if (outputSchemaName != null && outputSchemaName.Length > 0)
                    {
                        cmd.CommandText = string.Format(CultureInfo.InvariantCulture, deleteSchemaSqlCommand, namespaceId.ToString(CultureInfo.InvariantCulture));
                        schemaNameParam.Value = outputSchemaName;
                        cmd.ExecuteNonQuery();
                    }

                    // The definition row goes last, after its schema names were already read from
                    // it.
                    cmd.CommandText = deleteProcSqlCommand;
                    cmd.ExecuteNonQuery();
                    removeProcTransaction.Commit();
                }
                catch (Exception)
                {
                    isSuccessful = false;
                    // Rollback errors are swallowed so the method still returns false rather than
                    // throwing.
                    try
                    {
                        removeProcTransaction.Rollback();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return isSuccessful;
        }

        /// <summary>
        /// Lists the namespaces linked to the given site, ordered by name, each with its procedures
        /// loaded. A null site name is sent as an empty string; NULL columns map to -1 or empty
        /// strings, and the integer version becomes an invariant-culture string.
        /// </summary>
        internal static List<MpfNamespace> GetNamespaceObjects(DTE applicationObject, string siteName)
        {
            List<MpfNamespace> retval = new List<MpfNamespace>();
            SqlConnection cn = null;
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            string sql = "SELECT Namespace.NamespaceID, NamespaceName, Version, ProviderSource, Description " +
                                          "FROM Namespace INNER JOIN SiteNamespaces ON Namespace.NamespaceID = SiteNamespaces.NamespaceID " +
                                          "WHERE SiteNamespaces.SiteName = @SiteName ORDER BY Namespace.NamespaceName";

            try
            {
                string cnString = Utilities.GetMpfConfigDbConnectionString(applicationObject);
                cn = new SqlConnection(cnString);
                cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddWithValue("@SiteName", siteName ?? string.Empty);
                cn.Open();
                reader = cmd.ExecuteReader(CommandBehavior.SingleResult);

                while (reader.Read())
                {
                    MpfNamespace currentNamespace = new MpfNamespace((!reader.IsDBNull(0) ? reader.GetInt32(0) : -1),
                                                                        (!reader.IsDBNull(1) ? reader.GetString(1) : string.Empty),
                                                                        (!reader.IsDBNull(2) ? reader.GetInt32(2).ToString(CultureInfo.InvariantCulture) : string.Empty),
                                                                        (!reader.IsDBNull(3) ? reader.GetString(3) : string.Empty),
                                                                        (!reader.IsDBNull(4) ? reader.GetString(4) : string.Empty));
                    // Uses a separate connection built from the same string because this one is
                    // still busy with the open reader; a failure there only shortens that
                    // namespace's procedure list, since LoadProcedures swallows its own
                    // exceptions.
                    currentNamespace.Procedures = LoadProcedures(cnString, currentNamespace.NamespaceID, currentNamespace.NamespaceName);
                    retval.Add(currentNamespace);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (reader != null && reader.IsClosed == false)
                {
                    reader.Close();
                }
                if (cn != null && cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                reader = null;
                cmd = null;
                cn = null;
            }
            return retval;
        }

        /// <summary>
        /// Finds procedures whose invoke XML holds an execute or queue element with namespace and
        /// procedure attributes equal to the given names. Every procedure with invoke XML is read
        /// and parsed here, reusing one XmlDocument per row. Each matching element adds its own
        /// entry, so a procedure that calls the target twice appears twice.
        /// </summary>
        internal static List<MpfProcedure> GetCallingProcedures(DTE applicationObject, string namespaceName, string procedureName)
        {
            List<MpfProcedure> retval = new List<MpfProcedure>();
            SqlConnection cn = null;
            SqlCommand cmd = null;
            SqlDataReader reader = null;

            try
            {
                string sql = "SELECT n.NamespaceName, n.NamespaceId, p.ProcedureName, p.InvokeXml, p.Description, inSchema.SchemaXML as InputSchemaXML, " +
                    "outSchema.SchemaXML as OutputSchemaXML FROM ProcDefinition p JOIN Namespace n ON p.NamespaceId = n.NamespaceId " +
                    "LEFT OUTER JOIN XmlSchema inSchema on inSchema.SchemaName = p.InputSchema and inSchema.NamespaceID = p.NamespaceID " +
                    "LEFT OUTER JOIN XmlSchema outSchema on outSchema.SchemaName = p.OutputSchema and outSchema.NamespaceID = p.NamespaceID " +
                    "WHERE p.invokeXml IS NOT NULL ";

                cn = new SqlConnection(GetMpfConfigDbConnectionString(applicationObject));
                cmd = new SqlCommand(sql, cn);

                XmlDocument invokeXmlDoc = new XmlDocument();
                // With no resolver, loading the stored XML fetches no external DTDs or entities.
                invokeXmlDoc.XmlResolver = null;
                // Both names become XPath literals so quotes in them cannot break the predicate;
                // namespace N and procedure P give "@namespace='N' and @procedure='P'".
                string xPathQueryString = string.Format(CultureInfo.InvariantCulture, "@namespace={0} and @procedure={1}", XPathLiteral(namespaceName), XPathLiteral(procedureName));
                cn.Open();
                reader = cmd.ExecuteReader(CommandBehavior.SingleResult);
                while (reader.Read())
                {
                    // A row whose XML fails to parse throws, and the empty catch then ends the
                    // whole search with the matches found so far.
                    invokeXmlDoc.LoadXml(reader.GetString(3));
                    XmlNodeList nodesToCheck = invokeXmlDoc.SelectNodes("//execute[" + xPathQueryString + "] | //queue[" + xPathQueryString + "]");
                    foreach (XmlNode node in nodesToCheck)
                    {
                        MpfProcedure currentProc = new MpfProcedure(reader.GetString(2),
                                    (!reader.IsDBNull(3) ? reader.GetString(3) : string.Empty),
                                    (!reader.IsDBNull(4) ? reader.GetString(4) : string.Empty),
                                    (!reader.IsDBNull(5) ? reader.GetString(5) : string.Empty),
                                    (!reader.IsDBNull(6) ? reader.GetString(6) : string.Empty));

                        currentProc.NamespaceId = (!reader.IsDBNull(1) ? reader.GetInt32(1) : -1);
                        currentProc.NamespaceName = (!reader.IsDBNull(0) ? reader.GetString(0) : string.Empty);
                        retval.Add(currentProc);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (reader != null && reader.IsClosed == false)
                {
                    reader.Close();
                }
                if (cn != null && cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                reader = null;
                cmd = null;
                cn = null;
            }
            return retval;
        }

        /// <summary>
        /// The value as an XPath string literal: in the quotes that it does not hold, else joined with concat
        /// </summary>
        private static string XPathLiteral(string value)
        {
            // No apostrophe: wrap in apostrophes, so ab gives 'ab'.
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            // An apostrophe but no double quote is wrapped in double quotes; with both, each
            // apostrophe splits the text and concat rejoins it, so a'b"c gives concat('a', "'",
            // 'b"c').
            return value.Contains("\"") ? "concat('" + value.Replace("'", "', \"'\", '") + "')" : "\"" + value + "\"";
        }

        /// <summary>
        /// Looks up one procedure by namespace name and procedure name, joining in its input and
        /// output schema XML. Returns null when nothing matches or anything throws; if several rows
        /// match, the last one read is returned.
        /// </summary>
        internal static MpfProcedure GetMpfProcedure(DTE applicationObject, string namespaceName, string procedureName)
        {
            MpfProcedure retval = null;
            SqlConnection cn = null;
            SqlCommand cmd = null;
            SqlDataReader reader = null;

            try
            {
                string sql = "SELECT n.NamespaceName, n.NamespaceId, p.ProcedureName, p.InvokeXml, p.Description, inSchema.SchemaXML as InputSchemaXML, " +
                                    "outSchema.SchemaXML as OutputSchemaXML FROM Namespace n JOIN ProcDefinition p ON n.NamespaceID = p.NamespaceID " +
                                    "LEFT OUTER JOIN XmlSchema inSchema on inSchema.SchemaName = p.InputSchema and inSchema.NamespaceID = p.NamespaceID " +
                                    "LEFT OUTER JOIN XmlSchema outSchema on outSchema.SchemaName = p.OutputSchema and outSchema.NamespaceID = p.NamespaceID " +
                                    "WHERE n.NamespaceName=@NamespaceName AND p.ProcedureName=@ProcedureName";

                cn = new SqlConnection(GetMpfConfigDbConnectionString(applicationObject));
                cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddWithValue("@NamespaceName", namespaceName ?? string.Empty);
                cmd.Parameters.AddWithValue("@ProcedureName", procedureName ?? string.Empty);
                cn.Open();
                reader = cmd.ExecuteReader(CommandBehavior.SingleResult);

                while (reader.Read())
                {
                    // Columns follow the SELECT: 2 procedure name, 3 invoke XML, 4 description, 5
                    // and 6 input and output schema XML. NULLs become empty strings and a NULL
                    // namespace id becomes -1; a NULL procedure name throws and leaves the result
                    // null.
                    retval = new MpfProcedure(reader.GetString(2),
                                (!reader.IsDBNull(3) ? reader.GetString(3) : string.Empty),
                                (!reader.IsDBNull(4) ? reader.GetString(4) : string.Empty),
                                (!reader.IsDBNull(5) ? reader.GetString(5) : string.Empty),
                                (!reader.IsDBNull(6) ? reader.GetString(6) : string.Empty));

                    retval.NamespaceId = (!reader.IsDBNull(1) ? reader.GetInt32(1) : -1);
                    retval.NamespaceName = (!reader.IsDBNull(0) ? reader.GetString(0) : string.Empty);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (reader != null && reader.IsClosed == false)
                {
                    reader.Close();
                }
                if (cn != null && cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                reader = null;
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                cn = null;
            }
            return retval;
        }

        /// <summary>
        /// Hands the file path to ProvNamespacesClass and returns true, or false if any exception
        /// is thrown.
        /// </summary>
        internal static bool RegisterNamespaceFromFile(string filePath)
        {
            try
            {
                ProvNamespacesClass mpsNamespaceHelper = new ProvNamespacesClass();
                mpsNamespaceHelper.AddNamespacesFromFile(filePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as RegisterNamespaceFromFile but passes the namespace XML text directly.
        /// </summary>
        internal static bool RegisterNamespaceFromString(string namespaceXml)
        {
            try
            {
                ProvNamespacesClass mpsNamespaceHelper = new ProvNamespacesClass();
                mpsNamespaceHelper.AddNamespacesFromString(namespaceXml);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Probes Request1.xml, Request2.xml and so on in the directory and returns the first name
        /// not yet taken, without the directory; if Request1.xml and Request2.xml exist the result
        /// is Request3.xml.
        /// </summary>
        internal static string CreateUniqueSampleFileName(string directoryPath)
        {
            string requestFileNameTemplate = "Request{0}.xml";
            int i = 1;
            string sampleRequestFileName = string.Format(CultureInfo.InvariantCulture, requestFileNameTemplate, i.ToString(CultureInfo.InvariantCulture));
            while (File.Exists(Path.Combine(directoryPath, sampleRequestFileName)))
            {
                i++;
                sampleRequestFileName = string.Format(CultureInfo.InvariantCulture, requestFileNameTemplate, i.ToString(CultureInfo.InvariantCulture));
            }
            return sampleRequestFileName;
        }

        /// <summary>
        /// Builds a request whose execute element carries the two names escaped for XML, so an
        /// ampersand becomes &amp;amp;, with a before element from data to executeData in merge
        /// mode and an after element from executeData back to data in insert mode, then indents it.
        /// </summary>
        internal static string GenerateSampleRequest(string namespaceName, string procedureName)
        {
            string retval = "<request xmlns=\"http://provisioning.microsoft.com/MPF\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" +
                                "<data /><procedure><execute namespace=\"{0}\" procedure=\"{1}\">" +
                                "<before source=\"data\" destination=\"executeData\" mode=\"merge\" />" +
                                "<after source=\"executeData\" destination=\"data\" mode=\"insert\" />" +
                                "</execute></procedure></request>";

            retval = string.Format(CultureInfo.InvariantCulture, retval, System.Security.SecurityElement.Escape(namespaceName), System.Security.SecurityElement.Escape(procedureName));
            return PrettyPrint(retval);
        }

        /// <summary>
        /// Like the two-argument overload, but puts a sample executeData element generated from the
        /// input schema in place of the before element. Loading the schema is outside the try, so
        /// an unreadable schema throws to the caller; any failure while generating or trimming the
        /// sample falls back to the same before element the other overload uses.
        /// </summary>
        internal static string GenerateSampleRequest(string namespaceName, string procedureName, string inputSchema)
        {
            System.Xml.Schema.XmlSchemaSet currentSchemaCache = new System.Xml.Schema.XmlSchemaSet();
            System.Xml.XmlQualifiedName emptyQualifiedName = System.Xml.XmlQualifiedName.Empty;

            //Read the Namespace schema
            StringReader sr = new StringReader(inputSchema);
            XmlTextReader xtr = new XmlTextReader(sr);
            xtr.XmlResolver = null;
            currentSchemaCache.Add(null, xtr);

            MemoryStream ms = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(ms, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            string responseTemplate = "<request xmlns=\"http://provisioning.microsoft.com/MPF\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" +
                                                "<data /><procedure><execute namespace=\"{0}\" procedure=\"{1}\">" +
                                                "{2}\n<after source=\"executeData\" destination=\"data\" mode=\"insert\" />" +
                                                "</execute></procedure></request>";
            try
            {
                XmlSampleGenerator sampleGenerator = new XmlSampleGenerator(currentSchemaCache, emptyQualifiedName);
                sampleGenerator.WriteXml(writer);

                //Create Response Sample
                ms = (MemoryStream)writer.BaseStream;
                string sampleRequest = UTF8ByteArrayToString(ms.ToArray());
                // Stripping the xmlns and xmlns:xsi declarations lets the embedded elements take
                // on the request's own default namespace once inserted.
                sampleRequest = RemoveNamespaceFromString(sampleRequest, "xmlns=\"");
                sampleRequest = RemoveNamespaceFromString(sampleRequest, "xmlns:xsi=\"");

                // Anything ahead of the first "<executeData " tag, such as an XML declaration, is
                // cut off; if the tag is absent IndexOf gives -1, Substring throws and the catch
                // uses the fallback.
                if (sampleRequest.StartsWith("<executeData ") == false)
                {
                    sampleRequest = sampleRequest.Substring(sampleRequest.IndexOf("<executeData "));
                }

                // The sample goes into {2} unescaped because it is markup; only the two names are
                // escaped.
                responseTemplate = string.Format(CultureInfo.InvariantCulture, responseTemplate, System.Security.SecurityElement.Escape(namespaceName), System.Security.SecurityElement.Escape(procedureName), sampleRequest);
            }
            catch (Exception)
            {
                responseTemplate = string.Format(CultureInfo.InvariantCulture, responseTemplate, System.Security.SecurityElement.Escape(namespaceName), System.Security.SecurityElement.Escape(procedureName), "<before source=\"data\" destination=\"executeData\" mode=\"merge\" />");
            }

            return PrettyPrint(responseTemplate);
        }

        /// <summary>
        /// Parses the XML, so malformed input throws XmlException to the caller, and rewrites it
        /// indented per the XML editor settings: one tab per level when tabs are on, otherwise the
        /// editor tab size in spaces, so a tab size of 2 gives two spaces per level.
        /// </summary>
        internal static string PrettyPrint(string inputXmlBlob)
        {
            using (StringWriter sw = new StringWriter())
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(inputXmlBlob);
                XmlNodeReader xmlReader = new XmlNodeReader(doc);

                XmlTextWriter writer = new XmlTextWriter(sw);
                writer.Formatting = Formatting.Indented;

                if (XmlUseTabsInsteadOfSpaces() == true)
                {
                    writer.IndentChar = char.Parse("\t");
                    writer.Indentation = 1;
                }
                else
                {
                    writer.IndentChar = char.Parse(" ");
                    writer.Indentation = XmlGetTabSize();
                }

                writer.WriteNode(xmlReader, true);
                return sw.ToString();
            }
        }

        #region Registry
        private const int DefaultTabSize = 4; // Default for xml text editor
        private const bool DefaultUseTabs = true; // Default for xml text editor

        // Visual Studio Xml Editor does not record tab preference in Tools>Options
        // Instead use Visual Studio Xml Editor for formatting preferences when writing MPF requests.
        private static bool XmlUseTabsInsteadOfSpaces()
        {
            // Reads "Insert Tabs" from the current user's XML editor key: 1 means tabs, any other
            // integer means spaces, and a missing key, missing value or non-integer keeps the
            // default of tabs. Convert.ToString turns a missing value into an empty string, which
            // TryParse rejects.
            bool result = DefaultUseTabs;
            try
            {
                int intValue;
                RegistryKey xmlKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0\Text Editor\XML");
                if (xmlKey != null && Int32.TryParse(Convert.ToString(xmlKey.GetValue("Insert Tabs"), CultureInfo.InvariantCulture), out intValue))
                {
                    result = intValue == 1 ? true : false;
                }
                else
                {
                    result = DefaultUseTabs;
                }
            }
            catch (System.Security.SecurityException) // Key inaccessible
            {
                result = DefaultUseTabs;
            }
            catch (ArgumentException) // Key does not exist or has been deleted
            {
                result = DefaultUseTabs;
            }
            catch (ObjectDisposedException) // Key is closed
            {
                result = DefaultUseTabs;
            }
            return result;
        }

        /// <summary>
        /// Reads "Tab Size" from the same key; a missing key or non-integer value gives the default
        /// of 4.
        /// </summary>
        private static int XmlGetTabSize()
        {
            int tabSize = DefaultTabSize;
            try
            {
                RegistryKey xmlKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0\Text Editor\XML");
                // TryParse sets tabSize to 0 when it fails, so the default must be written back
                // here rather than relying on the initial value.
                if (xmlKey == null || !Int32.TryParse(Convert.ToString(xmlKey.GetValue("Tab Size"), CultureInfo.InvariantCulture), out tabSize))
                {
                    tabSize = DefaultTabSize;
                }
            }
            catch (System.Security.SecurityException) // Key inaccessible
            {
                tabSize = DefaultTabSize;
            }
            catch (ArgumentException) // Key does not exist or has been deleted
            {
                tabSize = DefaultTabSize;
            }
            catch (ObjectDisposedException) // Key is closed
            {
                tabSize = DefaultTabSize;
            }
            return tabSize;
        }
        #endregion

        /// <summary>
        ///   Convert a UTF8 Byte Array back to a string, dropping any leading characters
        ///   that come before the first element.
        /// </summary>
        internal static string UTF8ByteArrayToString(byte[] characters)
        {
            // The first character is always removed, then more until the text starts with '<';
            // when the bytes come from a writer that emitted a UTF-8 byte-order mark, that first
            // character is the mark, which GetString keeps. An empty array, or text with no '<',
            // ends with Remove throwing ArgumentOutOfRangeException.
            UTF8Encoding encoding = new UTF8Encoding();
            string retVal = encoding.GetString(characters);
            retVal = retVal.Remove(0, 1);
            while (retVal.StartsWith("<") == false)
            {
                retVal = retVal.Remove(0, 1);
            }
            return retVal;
        }

        /// <summary>
        /// Removes every occurrence of the pattern together with the quoted value after it and its
        /// closing quote, but not the space before it. With pattern xmlns=" on &lt;a xmlns="urn:x"
        /// b="1"&gt; the start is 3 and the closing quote 5 characters into the rest, so 7+5+1=13
        /// characters go and &lt;a  b="1"&gt; remains.
        /// </summary>
        internal static string RemoveNamespaceFromString(string input, string namespacePattern)
        {
            string returnValue = input;
            while (returnValue.Contains(namespacePattern))
            {
                int namespaceStartIndex = returnValue.IndexOf(namespacePattern);
                int namespaceEndIndex = returnValue.Substring(namespaceStartIndex + namespacePattern.Length).IndexOf("\"");
                returnValue = returnValue.Remove(namespaceStartIndex, (namespaceEndIndex + namespacePattern.Length + 1));
            }
            return returnValue;
        }

        /// <summary>
        /// Runs the procedure-fetch stored procedure for one namespace on its own connection and
        /// builds an MpfProcedure per row from columns 0, 6, 14, 3 and 4 by position, so a change
        /// to that result layout must be mirrored here. Namespace id and name come from the
        /// arguments, not the result; any exception leaves the rows read so far.
        /// </summary>
        private static List<MpfProcedure> LoadProcedures(string connectionString, int namespaceId, string namespaceName)
        {
            List<MpfProcedure> retVal = new List<MpfProcedure>();
            SqlConnection cn = null;
            SqlCommand cmd = null;
            SqlDataReader reader = null;

            try
            {
                cn = new SqlConnection(connectionString);
                cmd = new SqlCommand("maps_FetchProcedures", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // The id is sent as an invariant-culture string value rather than a typed integer.
                cmd.Parameters.Add(new SqlParameter("@NamespaceID", namespaceId.ToString(CultureInfo.InvariantCulture)));

                cn.Open();
                reader = cmd.ExecuteReader(CommandBehavior.SingleResult);
                while (reader.Read())
                {
                    MpfProcedure NewProcedure = new MpfProcedure(reader.GetString(0),
                                                                    (!reader.IsDBNull(6) ? reader.GetString(6) : string.Empty),
                                                                    (!reader.IsDBNull(14) ? reader.GetString(14) : string.Empty),
                                                                    (!reader.IsDBNull(3) ? reader.GetString(3) : string.Empty),
                                                                    (!reader.IsDBNull(4) ? reader.GetString(4) : string.Empty));

                    NewProcedure.NamespaceId = namespaceId;
                    NewProcedure.NamespaceName = namespaceName;
                    retVal.Add(NewProcedure);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (reader != null && reader.IsClosed == false)
                {
                    reader.Close();
                }
                if (cn != null && cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                reader = null;
                cmd = null;
                cn = null;
            }
            return retVal;
        }
    }
}
