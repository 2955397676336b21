// Stand-in for the maker's RSG framework (RSG.Configuration): the factory that reads the Bugstar
// settings file, and the settings it yields.
using System;
using System.Globalization;
using System.Xml.Linq;

using RSG.Configuration.Bugstar;

namespace RSG.Configuration.Bugstar
{
    /// <summary>
    /// The Bugstar settings: where the services are, how long a login lasts, which project and
    /// which user domain.
    /// </summary>
    public interface IBugstarConfig
    {
        String RESTService { get; }
        String AttachmentService { get; }
        String AuthenticationService { get; }
        int CookieTimeout { get; }
        uint ProjectId { get; }
        String UserDomain { get; }
    }
}

namespace RSG.Configuration
{
    /// <summary>
    /// Builds settings objects from settings files.
    /// </summary>
    public static class ConfigFactory
    {
        #region Methods
        /// <summary>
        /// Reads the bugstar.xml at the given path: a root element holding one child element for
        /// each setting. Values are kept as written; RESTService is expanded where it is used.
        /// </summary>
        public static IBugstarConfig CreateBugstarConfig(String path)
        {
            XElement root = XDocument.Load(path).Root;
            BugstarConfig config = new BugstarConfig();
            config.RESTService = Read(root, "RESTService", path);
            config.AttachmentService = Read(root, "AttachmentService", path);
            config.AuthenticationService = Read(root, "AuthenticationService", path);
            config.CookieTimeout = int.Parse(Read(root, "CookieTimeout", path), CultureInfo.InvariantCulture);
            config.ProjectId = uint.Parse(Read(root, "ProjectId", path), CultureInfo.InvariantCulture);
            config.UserDomain = Read(root, "UserDomain", path);
            return config;
        }

        /// <summary>
        /// The trimmed text of the named child element; a missing element is an error.
        /// </summary>
        private static String Read(XElement root, String name, String path)
        {
            XElement element = root.Element(name);
            if (element == null)
            {
                throw new FormatException(String.Format("{0} has no {1} element.", path, name));
            }
            return element.Value.Trim();
        }
        #endregion // Methods

        #region Classes
        /// <summary>
        /// The settings as read from the file.
        /// </summary>
        private class BugstarConfig : IBugstarConfig
        {
            public String RESTService { get; set; }
            public String AttachmentService { get; set; }
            public String AuthenticationService { get; set; }
            public int CookieTimeout { get; set; }
            public uint ProjectId { get; set; }
            public String UserDomain { get; set; }
        }
        #endregion // Classes
    }
}
