/*
 * Defines the classes that XmlSerializer maps onto the tool's settings XML, plus a static parser
 * that reads and writes that XML. ParseXml and SaveXml both use BuildTeamToolSettings.xml beside
 * the entry executable, so a file that is saved can be read back the same way. Elements and
 * attributes the XML leaves out keep their default values, which is null for objects and lists. A
 * helper extension on CheckoutColumn picks one item's source paths by name.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;

namespace BuildTeamTool
{
    // All of these below classes map to what XML elements do
    #region Sync/Checkout/Compile Stuff
    public class SyncTab
    {
        /// <summary>
        /// The attribute text must match a TabVisibility member name, or deserialization throws.
        /// </summary>
        [XmlAttribute("Visibility")]
        public TabVisibility TabVisibility { get; set; }

        /// <summary>
        /// XmlElement on a list means repeated Button elements sit directly inside the tab with no
        /// wrapping list element.
        /// </summary>
        [XmlElement("Button")]
        public List<SyncButton> Buttons { get; set; }
    }

    public class CheckoutColumn
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Each Item element in the column adds one ColumnItem in document order.
        /// </summary>
        [XmlElement("Item")]
        public List<ColumnItem> Items { get; set; }
    }

    public class ColumnItem
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Each repeated Source element adds one location to check out.
        /// </summary>
        [XmlElement("Source")]
        public List<string> Sources { get; set; }
    }

    public class CheckoutTab
    {
        [XmlAttribute("Visibility")]
        public TabVisibility TabVisibility { get; set; }

        [XmlElement("FirstColumn")]
        public CheckoutColumn FirstColumn { get; set; }

        [XmlElement("SecondColumn")]
        public CheckoutColumn SecondColumn { get; set; }

        [XmlElement("ThirdColumn")]
        public CheckoutColumn ThirdColumn { get; set; }
    }

    public class CompilerItem
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// The Type attribute text must match a BuildType member name exactly, or deserialization
        /// throws.
        /// </summary>
        [XmlAttribute("Type")]
        public BuildType Type { get; set; }

        [XmlElement("Config")]
        public string Config { get; set; }

        [XmlElement("Platform")]
        public string Platform { get; set; }

        /// <summary>
        /// Priority must hold integer text; other text makes deserialization throw.
        /// </summary>
        [XmlElement("Priority")]
        public int Priority { get; set; }

        [XmlElement("OverrideEnvironment")]
        public string OverrideEnvironment { get; set; }

        [XmlElement("CodeProject")]
        public string CodeProject { get; set; }

        [XmlElement("ScriptProject")]
        public string ScriptProject { get; set; }

        [XmlElement("ShaderProject")]
        public string ShaderProject { get; set; }

        /// <summary>
        /// The prerequisites come in as one raw string, and this class does no splitting.
        /// </summary>
        [XmlElement("PreRequisites")]
        public string PreRequisiteNames { get; set; }

        [XmlElement("OverrideCompilerExe")]
        public string OverrideCompilerExe { get; set; }

        [XmlElement("Command")]
        public string Command { get; set; }
    }

    public class CompilerColumn
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Repeated Item elements become CompilerItem entries in the order they appear.
        /// </summary>
        [XmlElement("Item")]
        public List<CompilerItem> Items { get; set; }
    }

    public class CompileConfiguration
    {
        [XmlElement("CodeProject")]
        public string CodeProject { get; set; }

        [XmlElement("ScriptProject")]
        public string ScriptProject { get; set; }

        [XmlElement("ShaderProject")]
        public string ShaderProject { get; set; }

        [XmlElement("CodeCompileFlags")]
        public string CodeCompileFlags { get; set; }

        [XmlElement("CodeUseMsBuild")]
        public string CodeUseMsBuild { get; set; }

        [XmlElement("CodeCompileCompleteFlags")]
        public string CodeCompileCompleteFlags { get; set; }

        [XmlElement("ShaderCompileCompleteFlags")]
        public string ShaderCompileCompleteFlags { get; set; }

        [XmlElement("ShaderCompileFlags")]
        public string ShaderCompileFlags { get; set; }

        [XmlElement("ShaderReconcilePath")]
        public string ShaderReconcilePath { get; set; }
    }

    public class CompilerTab
    {
        [XmlAttribute("Visibility")]
        public TabVisibility TabVisibility { get; set; }

        [XmlElement("Configuration")]
        public CompileConfiguration Configuration { get; set; }

        [XmlElement("FirstColumn")]
        public CompilerColumn FirstColumn { get; set; }

        [XmlElement("SecondColumn")]
        public CompilerColumn SecondColumn { get; set; }

        [XmlElement("ThirdColumn")]
        public CompilerColumn ThirdColumn { get; set; }
    }
    #endregion

    #region Sync Tab Stuff
    public class SyncButton
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Each repeated Location element adds one path, which may hold $() tokens.
        /// </summary>
        [XmlElement("Location")]
        public List<string> Location { get; set; }
    }

    public class SyncData
    {
        /// <summary>
        /// Repeated SyncData elements inside a SyncDataNew or SyncDataOld element fill this list.
        /// For example, two children holding 5 and 7 give [5, 7].
        /// </summary>
        [XmlElement("SyncData")]
        public List<int> SyncDataList { get; set; }
    }

    public class SyncOverallData
    {
        /// <summary>
        /// The same SyncData type holds both the new and the old number lists.
        /// </summary>
        [XmlElement("SyncDataNew")]
        public SyncData SyncDataNew { get; set; }

        [XmlElement("SyncDataOld")]
        public SyncData SyncDataOld { get; set; }
    }
    #endregion

    #region Button Tab Stuff
    public class ButtonTab
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Visibility")]
        public TabVisibility TabVisibility { get; set; }

        /// <summary>
        /// Buttons appear in the order their Button elements are written.
        /// </summary>
        [XmlElement("Button")]
        public List<ButtonData> Buttons { get; set; }
    }

    public class ButtonData
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("Command")]
        public string Command { get; set; }

        [XmlElement("Args")]
        public string Args { get; set; }
    }
    #endregion

    #region AssetMapping Stuff
    public class AssetMapping
    {
        /// <summary>
        /// Utilities matches Branch against the last segment of RS_SCRIPTBRANCH, ignoring case, to
        /// choose the $(Assets) value.
        /// </summary>
        [XmlElement("Branch")]
        public string Branch { get; set; }

        [XmlElement("Asset")]
        public string Asset { get; set; }
    }

    public class AssetMappings
    {
        /// <summary>
        /// Repeated AssetMapping elements sit directly inside AssetMappings. If two share a branch,
        /// Utilities uses the first one.
        /// </summary>
        [XmlElement("AssetMapping")]
        public List<AssetMapping> AssetMapping { get; set; }
    }
    #endregion

    #region ToolSettings
    /// <summary>
    /// Without an XmlRoot attribute, the serializer expects and writes a root element named after
    /// the type, ToolSettings.
    /// </summary>
    [XmlType]
    public class ToolSettings
    {
        [XmlElement("FirstTab")]
        public ButtonTab FirstTab { get; set; }

        [XmlElement("SecondTab")]
        public ButtonTab SecondTab { get; set; }

        [XmlElement("SyncTab")]
        public SyncTab SyncTab { get; set; }

        [XmlElement("TUSyncTab")]
        public SyncTab TUSyncTab { get; set; }

        [XmlElement("DLCSyncTab")]
        public SyncTab DLCSyncTab { get; set; }

        [XmlElement("CheckoutTab")]
        public CheckoutTab CheckoutTab { get; set; }

        [XmlElement("TUCheckoutTab")]
        public CheckoutTab TUCheckoutTab { get; set; }

        [XmlElement("CompilerTab")]
        public CompilerTab CompilerTab { get; set; }

        [XmlElement("SyncTabData")]
        public SyncOverallData BaseSyncData { get; set; }

        [XmlElement("SyncTUTabData")]
        public SyncOverallData TUSyncData { get; set; }

        [XmlElement("SyncDLCTabData")]
        public SyncOverallData DLCSyncData { get; set; }

        [XmlElement("EmailTemplate")]
        public string EmailTemplate { get; set; }

        [XmlElement("TextTemplate")]
        public string TextTemplate { get; set; }

        [XmlElement("AssetMappings")]
        public AssetMappings AssetMappingInfo { get; set; }
    }
    #endregion

    #region Xml Parser/Saver
    /// <summary>
    /// Parses .xml and turns into c# class
    /// </summary>
    public static class XmlParser // Our .xml to classes parser
    {
        /// <summary>
        /// The path is computed once, when the class is first used. If GetParent returns null, the
        /// null-conditional yields null and the path collapses to just the file name after a
        /// backslash.
        /// </summary>
        private static readonly string fileLocation = Directory.GetParent(Assembly.GetEntryAssembly().Location)?.ToString() + @"\BuildTeamToolSettings.xml";

        /// <summary>
        /// Parses the .xml file and returns a ToolSettings class
        /// </summary>
        public static ToolSettings ParseXml()
        {
            // A missing file or bad XML throws instead of returning defaults.
            ToolSettings ret;
            // A new serializer is built on every call; it reads the same ToolSettings shape that
            // SaveXml writes.
            XmlSerializer xmlReadSerializer = new XmlSerializer(typeof(ToolSettings));
            // The using block disposes the reader even if Deserialize throws, and the exception is
            // passed on to the caller.
            using (XmlReader reader = XmlReader.Create(fileLocation))
            {
                ret = (ToolSettings)xmlReadSerializer.Deserialize(reader);
            }
            return ret;
        }

        /// <summary>
        /// We overwrite the whole .xml file with the current settings.
        /// </summary>
        public static void SaveXml(ToolSettings curSetting)
        {
            XmlSerializer x = new XmlSerializer(typeof(ToolSettings));
            // File.CreateText empties an existing file before writing, so the file is cut short if
            // Serialize throws partway.
            using (StreamWriter sw = File.CreateText(fileLocation))
            {
                x.Serialize(sw, curSetting);
            }
        }

        /// <summary>
        /// Returns the Sources list of the first item whose Name equals curName under ordinal,
        /// case-sensitive comparison. For example, with items A and B and curName B, it returns B's
        /// list. The returned list is the item's own object, so changes to it change the loaded
        /// settings.
        /// </summary>
        public static List<string> GetColumnSourcesFromName(this CheckoutColumn curColumn, string curName)
        {
            List<string> ret = new List<string>();
            // If the column has no Items list, the foreach throws a NullReferenceException.
            foreach (ColumnItem curItem in curColumn.Items)
            {
                if (curItem.Name == curName)
                {
                    // Break stops at the first match, so later items with the same name are never
                    // returned. When nothing matches, the new empty list is returned.
                    ret = curItem.Sources;
                    break;
                }
            }
            return ret;
        }
    }
    #endregion
}
