/*
 * Downloads an InfoPath form's XML from a SharePoint source URL, runs InfoPathConverter on it, and
 * uploads the converted file to a destination URL. Execute drives the steps in order. If the form
 * names a template, that template is downloaded, unpacked, patched in manifest.xsf and
 * template.xml, and repacked, and only then is the form given the local template path and a new
 * form name. Every SharePoint call uses the credentials passed to the constructor. Temporary files
 * and folders are removed in finally blocks, even when a step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prirador.InfoPath.CovertingApp.Helper;
using Microsoft.SharePoint.Client;
using System.Xml;
using System.Text;
using System.Net;

namespace Prirador.InfoPath.CovertingApp.Converting
{
    internal class ConvertTask
    {
        private ICredentials credentials;

        internal string SourceURL { get; set; }

        internal string DestinationURL { get; set; }

        internal string ViewName { get; set; }

        internal int ID { get; set; }

        internal string LogInfo { get; set; }

        internal ConvertTask(ICredentials credentials)
        {
            Validation.NotNull(credentials, "Credentials");

            this.credentials = credentials;
        }

        internal void Execute()
        {
            // A non-empty LogInfo makes Execute return at once, so such a task neither checks its
            // URLs nor downloads anything.
            if (!string.IsNullOrEmpty(LogInfo))
            {
                return;
            }
            Validation.NotNullOrEmpty(SourceURL, "SourceURL");
            Validation.NotNullOrEmpty(DestinationURL, "DestinationURL");


            //Create Source XML Document
            XmlDocument doc = new XmlDocument() { PreserveWhitespace = true };
            // PreserveWhitespace keeps the form's whitespace as loaded when it is saved to
            // inputPath later.
            doc.LoadXml(GetSourceFormXML());

            // GetTempFileName creates an empty file straight away, but templateInPath is only a
            // name until DownloadTemplate writes it, so the finally block checks that each file
            // exists before deleting it.
            string inputPath = Path.GetTempFileName();
            string templateInPath = Path.Combine(Path.GetTempPath(), string.Format("{0}.xsn", Guid.NewGuid()));
            try
            {
                string template = InfoPathUtils.GetInfoPathTemplate(doc);
                // A form with no template reference skips template handling and is converted as
                // loaded.
                if (!string.IsNullOrEmpty(template))
                {
                    // A new GUID-based name is made on each run and written to the manifest, to
                    // template.xml and to the form, so all three carry the same value.
                    string formName = string.Format("urn:schemas-microsoft-com:office:infopath:{0}", Guid.NewGuid());
                    DownloadTemplate(template, templateInPath);
                    ProcessTemplate(templateInPath, formName);
                    // The template must be downloaded and repacked before this call, because the
                    // form is given the local path of the repacked file.
                    InfoPathUtils.SetInfoPathTemplate(templateInPath, doc);
                    InfoPathUtils.SetInfoPathFormName(formName, doc);
                }
                doc.Save(inputPath);
                InfoPathConverter ip = new InfoPathConverter();
                string resultPath = ip.Execute(inputPath, ViewName);
                // A null or empty result path means nothing is uploaded, and Execute returns
                // normally.
                if (!string.IsNullOrEmpty(resultPath))
                {
                    SaveFile(resultPath);
                }
            }
            finally
            {
                if (System.IO.File.Exists(inputPath))
                {
                    System.IO.File.Delete(inputPath);
                }
                if (System.IO.File.Exists(templateInPath))
                {
                    System.IO.File.Delete(templateInPath);
                }
            }
        }





        private void ProcessTemplate(string path, string formName)
        {
            Validation.NotNullOrEmpty(path, "TemlatePath");
            Validation.NotNullOrEmpty(formName, "FromName");

            // Each call unpacks into its own GUID-named temp folder, and the finally block deletes
            // that folder recursively.
            string destDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                CabHelper.DecompressCabinet(path, destDirectory);
                // The local .xsn path is passed as the publish URL, so publishUrl in the manifest
                // names the temp file that is about to be repacked.
                ProcessTemplateManifest(Path.Combine(destDirectory, "manifest.xsf"),
                    formName, path);
                ProcessTemplateXML(Path.Combine(destDirectory, "template.xml"), formName);
                // Repacking writes to the same path the cabinet was read from, which replaces the
                // downloaded template.
                CabHelper.CompressDirectory(destDirectory, path);
            }
            finally
            {
                if (Directory.Exists(destDirectory))
                {
                    Directory.Delete(destDirectory, true);
                }
            }
        }

        private void ProcessTemplateManifest(string path, string formName, string publishURL)
        {
            Validation.NotNullOrEmpty(path, "Path");
            Validation.NotNullOrEmpty(formName, "FormName");
            Validation.NotNullOrEmpty(publishURL, "PublishURL");
            XmlDocument doc = new XmlDocument() { PreserveWhitespace = true };
            doc.Load(path);
            XmlNamespaceManager xmlns = new XmlNamespaceManager(doc.NameTable);
            xmlns.AddNamespace("xsf", "http://schemas.microsoft.com/office/infopath/2003/solutionDefinition");

            // Only the first xDocumentClass element is changed. If the manifest has none, the cast
            // yields null and the next line throws.
            XmlElement root = doc.SelectSingleNode("//xsf:xDocumentClass", xmlns) as XmlElement;
            root.SetAttribute("publishUrl", publishURL);
            root.SetAttribute("name", formName);
            root.SetAttribute("requireFullTrust", "no");

            doc.Save(path);
        }

        private void ProcessTemplateXML(string path, string formName)
        {
            Validation.NotNullOrEmpty(path, "Path");
            Validation.NotNullOrEmpty(formName, "FormName");

            XmlDocument doc = new XmlDocument() { PreserveWhitespace = true };
            doc.Load(path);
            InfoPathUtils.SetInfoPathFormName(formName, doc);

            doc.Save(path);
        }

        private void DownloadTemplate(string templateURL, string outputPath)
        {
            Validation.NotNullOrEmpty(templateURL, "TemplateURL");
            Validation.NotNullOrEmpty(outputPath, "OutputPath");
            ClientContext ctx = new ClientContext(templateURL);
            ctx.Credentials = credentials;

            // OpenBinaryDirect receives only the URL's local path, while the context was built
            // from the full URL.
            Uri uri = new Uri(templateURL);

            FileInformation fileInfo = Microsoft.SharePoint.Client.File.OpenBinaryDirect(ctx, uri.LocalPath);
            // The download is buffered in memory and then written with FileMode.Create, which
            // overwrites any file already at outputPath.
            using (ctx)
            using (fileInfo.Stream)
            using (MemoryStream tempStream = fileInfo.Stream.ToMemoryStream())
            {
                using (FileStream fs = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    tempStream.WriteTo(fs);
                }
            }



        }
        private void SaveFile(string resultPath)
        {
            Validation.NotNullOrEmpty(resultPath, "ResultPDFPath");

            ClientContext ctx = new ClientContext(DestinationURL);
            ctx.Credentials = credentials;
            try
            {
                using (ctx)
                using (FileStream fs = new FileStream(resultPath, FileMode.Open))
                {
                    Uri uri = new Uri(DestinationURL);
                    // Passing true lets the upload overwrite an existing file at the destination
                    // path.
                    Microsoft.SharePoint.Client.File.SaveBinaryDirect(ctx, uri.LocalPath, fs, true);
                }
            }
            finally
            {
                // The converter's output file is deleted whether or not the upload succeeds.
                System.IO.File.Delete(resultPath);
            }
        }

        private string GetSourceFormXML()
        {
            ClientContext ctx = new ClientContext(SourceURL);
            ctx.Credentials = credentials;

            Uri uri = new Uri(SourceURL);

            FileInformation fileInfo = Microsoft.SharePoint.Client.File.OpenBinaryDirect(ctx, uri.LocalPath);

            using (ctx)
            using (fileInfo.Stream)
            using (MemoryStream tempStream = new MemoryStream())
            {
                // The source is copied in 64 KB chunks until Read returns 0.
                byte[] buffer = new byte[65536];

                int bytesRead = 0;

                while ((bytesRead = fileInfo.Stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    tempStream.Write(buffer, 0, bytesRead);
                }
                tempStream.Seek(0, SeekOrigin.Begin);
                byte[] file = tempStream.ToArray();
                //Remove BOM
                string result = Encoding.UTF8.GetString(file);
                // The UTF-8 preamble bytes decode to a single U+FEFF character. When the
                // downloaded text starts with that character, it is removed so the string given to
                // LoadXml begins with the document itself.
                string preamble = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
                if (result.StartsWith(preamble, StringComparison.Ordinal))
                {
                    result = result.Remove(0, preamble.Length);
                }
                return result;
            }

        }
    }
}
