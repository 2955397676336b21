/*
 * Starts the WPF application and, when the main window is created, builds the Perforce and Bugstar
 * services. It then loads the tool settings from XML and fills the shared Global fields that the
 * rest of the tool reads. Those Global fields are only set inside CreateMainWindow, so they are
 * empty until the main window is created.
 */
using RSG.Configuration;
using RSG.Configuration.Bugstar;
using RSG.Editor.Controls;
using RSG.Editor.Controls.Bugstar;
using RSG.Editor.Controls.Perforce;
using RSG.Interop.Bugstar;
using RSG.Interop.Perforce;
using System;
using System.Windows;

namespace BuildTeamTool
{
    class BuildTeamToolApp : RsBasicApplication
    {
        private IPerforceService2 _perforceService;
        private IBugstarService _bugstarInstance;

        #region Properties
        public override String AuthorEmailAddress
        {
            get { return "build-tools@studio.example"; }
        }
        #endregion // Properties

        [STAThread]
        public static void Main(String[] args)
        {
            OnEntry(new BuildTeamToolApp());
        }

        protected override Window CreateMainWindow()
        {
            _perforceService = GetService<IPerforceService2>();
            _bugstarInstance = CreateBugstarService();
            // The settings must be parsed before Utilities is constructed. Its constructor reads
            // Global._toolSettings.AssetMappingInfo to fill the $(Assets) mapping, and with the
            // order swapped that read would hit a null reference.
            Global._toolSettings = XmlParser.ParseXml();
            Global._utilities = new Utilities(Log);
            // $(CodeRoot) expands to RS_CODEBRANCH through the Utilities mapping. The variable is
            // set for this process, so child processes it starts inherit it.
            Environment.SetEnvironmentVariable("SCE_ORBIS_SDK_DIR", Global._utilities.SubstituteVariables("$(CodeRoot)\\sdk\\orbis"));
            Global._perforceHandler = new PerforceHandler(_perforceService,Log);
            Global._bugstarHandler = new BugstarHandler(_bugstarInstance, Log);
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            Global._log = Log;
            return new BuildMainWindow();
        }

        public override object GetService(Type serviceType)
        {
            // The Perforce service is built here only while the field is still null. Once it is
            // set, requests for IPerforceService2 fall through to base.GetService.
            if (serviceType == typeof(IPerforceService2) && this._perforceService == null)
            {
                this._perforceService = new PerforceService(this.Log, "BuildTeamToolApp.cs", Environment.GetEnvironmentVariable("RS_TOOLSROOT"), TimeSpan.MaxValue);
                return this._perforceService;
            }
            // This returns whatever the field holds, which stays null until CreateMainWindow has
            // called CreateBugstarService.
            if (serviceType == typeof(IBugstarService))
                return this._bugstarInstance;
            return base.GetService(serviceType);
        }

        private IBugstarService CreateBugstarService()
        {
            IBugstarConfig config = ConfigFactory.CreateBugstarConfig("X:\\gta5\\src\\tools_auto_release\\gametools\\BuildTeamTool\\BuildTeamTool\\bugstar.xml");
            return new PersistedBugstarService(new BugstarConnection(config.RESTService, config.AttachmentService, config.AuthenticationService, config.CookieTimeout), config.ProjectId, config.UserDomain, Environment.GetEnvironmentVariable("TEMP"));
        }
    }
}
