/*
 * Reads and rewrites attributes inside a form's mso-infoPathSolution processing instruction,
 * treating its value as plain text edited with regular expressions rather than parsed. The form
 * must contain that instruction, since the selected node is used without a null check.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Prirador.InfoPath.CovertingApp.Helper {
    static class InfoPathUtils {
        internal static string GetInfoPathTemplate(XmlDocument form) {
            Validation.NotNull(form, "FromXML");

            XmlNode node = form.SelectSingleNode("/processing-instruction(\"mso-infoPathSolution\")");

            return Regex.Match(node.Value,
                @"href[\s='""]+(?<href>[^'""]+)",
                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace).Value.Replace("href=\"", string.Empty);
        }

        internal static void SetInfoPathTemplate(string templatePath, XmlDocument form) {
            Validation.NotNullOrEmpty(templatePath, "TemplatePath");
            Validation.NotNull(form, "form");

            XmlNode node = form.SelectSingleNode("/processing-instruction(\"mso-infoPathSolution\")");
            node.Value = Regex.Replace(
                                node.Value,
                                @"href[\s='""]+(?<href>[^'""]+)['""]",
                                string.Format("href=\"{0}\"", new Uri(templatePath).AbsoluteUri),
                                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
        }

        internal static XmlDocument SetInfoPathFormName(string formName, XmlDocument form) {
            Validation.NotNullOrEmpty(formName, "FromName");
            Validation.NotNull(form, "Form");

            XmlNode node = form.SelectSingleNode("/processing-instruction(\"mso-infoPathSolution\")");
            // Every name attribute in the instruction is replaced, and the same document, changed
            // in place, is returned.
            node.Value = Regex.Replace(
                                node.Value,
                                @"name[='""]+[^'""]+['""]+",
                                string.Format("name=\"{0}\"", formName),
                                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
            return form;
        }
    }
}
