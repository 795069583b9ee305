/*
 * Holds the fixed strings the add-in shares: identifiers, display texts for windows and commands,
 * registry locations and option names, plus a two-value submission mode. Utilities reads the
 * provisioning registry value names below from the local machine hive. It looks up the same
 * settings first through the options category, page and key names, and uses the registry values
 * when those give nothing.
 */
namespace Microsoft.Provisioning.Sdk.Addin
{
    public enum RequestSubmissionMode
    {
        Request,
        Response,
    }

    internal static class SdkConstants
    {
        internal const string GuidNamespace = "{BF898C3A-786B-4fa7-9C78-0BF84F9E3D86}";
        internal const string GuidProcedure = "{BEA48D58-A449-4920-96F8-EE96FC6766E0}";
        internal const string GuidContent = "{F7B0FD7A-AE43-4c46-B42B-754CB2D7D5FB}";
        internal const string GuidFindProcedureUsage = "{F04DB236-8D4C-435a-B53B-E3F5346D282E}";
        internal const string GuidTraceView = "{35C6654C-D242-48fb-AC4D-F6FA164B00E8}";

        internal const string ConnectNamespaceBrowserTitle = "MPS Namespace Explorer";
        internal const string ConnectProcedureBrowserTitle = "MPS Procedure Browser";
        internal const string ConnectContentBrowserTitle = "MPS Content Browser";
        internal const string ConnectFindProcedureUsageTitle = "Find MPS Procedures";
        internal const string ConnectToolMenuCommandText = "Show all MPS SDK tool windows";
        internal const string ConnectToolMenuToolTip = "Opens all of the MPS SDK tool windows";

        internal const string ConnectTraceViewTitle = "MPS TraceView";        
        internal const string ConnectTraceViewCommandText = "Show TraceView";                
        internal const string ConnectTraceViewToolTip = "Shows the MPS TraceView tool window";

        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE by the Utilities registry getters, which read the three
        /// value names below from it; a missing key or value yields an empty string.
        /// </summary>
        internal const string RegistryMpfProvisioningRoot = @"SOFTWARE\Microsoft\Provisioning";
        internal const string RegistryMpfClientServerKeyName = "Configuration Server";
        internal const string RegistryMpfClientConfigDbKeyName = "Configuration Database";
        internal const string RegistryMpfSiteNameKeyName = "Site";

        /// <summary>
        /// Category and page index the environment's Properties collection, and the three keys name
        /// items on that page; Utilities checks them before the registry values above.
        /// </summary>
        internal const string OptionsMpsCategoryName = "Microsoft Provisioning System";
        internal const string OptionsMpsGeneralPage = "General Options";
        internal const string OptionsConfigurationServerKey = "ConfigurationServer";
        internal const string OptionsConfigurationDatabaseKey = "ConfigurationDatabase";
        internal const string OptionsSiteNameKey = "SiteName";

        internal const string OptionsMpsSdkRegistryRoot = @"SOFTWARE\Microsoft\VisualStudio\8.0\Addins\Mpf Development Tools";
        internal const string OptionsMpsReferencesKey = @"SOFTWARE\Microsoft\.NETFramework\v2.0.50727\AssemblyFoldersEx\MPS SDK";
        internal const string OptionsMpsReferencesPath = @"C:\Program Files\Microsoft Hosting\Development\References\";
    }
}
