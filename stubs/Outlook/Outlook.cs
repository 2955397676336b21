// Stand-in for Microsoft.Office.Interop.Outlook, the interop to the Outlook host program. Outlook
// cannot be had, so a mail draft is shown by writing it to an .html file in the temp folder and
// opening that file with its default program.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Microsoft.Office.Interop.Outlook
{
    #region Enums
    /// <summary>
    /// The kinds of item Outlook can create.
    /// </summary>
    public enum OlItemType
    {
        olMailItem
    }

    /// <summary>
    /// The formats a mail body can take.
    /// </summary>
    public enum OlBodyFormat
    {
        olFormatHTML
    }
    #endregion // Enums

    /// <summary>
    /// The Outlook program.
    /// </summary>
    public class Application
    {
        /// <summary>
        /// A new, empty item of the given kind.
        /// </summary>
        public object CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    /// <summary>
    /// A mail draft.
    /// </summary>
    public class MailItem
    {
        #region Properties
        public String To { get; set; }
        public String Subject { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        public String HTMLBody { get; set; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Writes the recipient and subject, then the HTML body, to a new .html file in the temp
        /// folder and opens it. The stand-in never blocks, whatever modal says.
        /// </summary>
        public void Display(bool modal)
        {
            String path = Path.Combine(Path.GetTempPath(), "MailDraft-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".html");
            String header = "<p><b>To:</b> " + WebUtility.HtmlEncode(To) + "<br>\n<b>Subject:</b> " + WebUtility.HtmlEncode(Subject) + "</p><hr>\n";
            File.WriteAllText(path, header + HTMLBody);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        #endregion // Methods
    }
}
