// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.IO;
using System.Net;
using System.Text;
using log4net;
using WMM.Tapioca.Instance;

namespace WMM.Tapioca.Utilities
{
    /// <summary>
    /// A findings page in Documents\Tapioca.
    /// </summary>
    internal class HtmlReport
    {
        private readonly StringBuilder body = new StringBuilder();

        internal static string PathOf(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Tapioca", fileName);
        }

        /// <summary>
        /// The instance the DTS was discovered from, when it has facts; else null, and the page
        /// and the log say so.
        /// </summary>
        internal InstanceDocument InstanceWithFacts(DTS dts, ILog log)
        {
            InstanceDocument instance = dts.Entry as InstanceDocument;
            if (instance == null || instance.Facts.Count == 0)
            {
                Paragraph("The DTS has no instance facts: there is nothing to check.");
                log.Info("The DTS has no instance facts: there is nothing to check.");
                return null;
            }
            return instance;
        }

        internal void Heading(string text)
        {
            body.AppendLine("<h2>" + WebUtility.HtmlEncode(text) + "</h2>");
        }

        internal void Paragraph(string text)
        {
            body.AppendLine("<p>" + WebUtility.HtmlEncode(text) + "</p>");
        }

        internal void TableHeader(params string[] cells)
        {
            body.Append("<table border=\"1\" cellspacing=\"0\"><tr>");
            foreach (string cell in cells)
            {
                body.Append("<th>" + WebUtility.HtmlEncode(cell) + "</th>");
            }
            body.AppendLine("</tr>");
        }

        internal void Row(params string[] cells)
        {
            body.Append("<tr>");
            foreach (string cell in cells)
            {
                body.Append("<td>" + WebUtility.HtmlEncode(cell) + "</td>");
            }
            body.AppendLine("</tr>");
        }

        internal void EndTable()
        {
            body.AppendLine("</table>");
        }

        internal void Write(string fileName, string title)
        {
            File.WriteAllText(PathOf(fileName), "<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>"
                + WebUtility.HtmlEncode(title) + "</h1>" + body + "</body></html>");
        }
    }
}
