/*
 * Turns an InfoPath form file into a PDF next to it by starting InfoPath through COM, opening the
 * form, optionally switching its view, exporting with retries and polling until the file appears.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Prirador.InfoPath.CovertingApp.Helper;

namespace Prirador.InfoPath.CovertingApp.Converting {
    class InfoPathConverter {
        private const int OpenBehavior = 8;

        internal InfoPathConverter() {
        }

        internal string Execute(string srcFile, string viewName) {
            Validation.NotNullOrEmpty(srcFile, "FormPath");

            // The output keeps folder and name, e.g. C:\forms\a.xml becomes C:\forms\a.PDF.
            var pdfPath = Path.ChangeExtension(srcFile, "PDF");

            Guid infoPathappGuid = new Guid("8075835F-5146-11D5-A672-00B0D022E945");

            Microsoft.Office.Interop.InfoPath.Application infoPathApp =
                (Microsoft.Office.Interop.InfoPath.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(infoPathappGuid));
            try {
                var xDoc = infoPathApp.XDocuments.Open(srcFile, OpenBehavior);

                if( !string.IsNullOrEmpty(viewName)) {
                    xDoc.View.SwitchView(viewName);
                    System.Threading.Thread.Sleep(200);
                }

                // Up to five export attempts 15 seconds apart; if all fail, an AggregateException
                // holding each failure is thrown.
                Retry.Do(() => xDoc.View.Export(pdfPath, "PDF"), TimeSpan.FromSeconds(15), 5);
                WaitForCreating(pdfPath);
            }
            finally {
                // InfoPath is quit without saving whether or not the export succeeded.
                infoPathApp.Quit(false);
            }

            return pdfPath;
        }

        /// <summary>
        /// Polls every 200 ms and throws after the 101st failed check, about 20 seconds in total.
        /// </summary>
        internal void WaitForCreating(string path) {
            int count = 0;
            while(!File.Exists(path)) {
                System.Threading.Thread.Sleep(200);
                ++count;
                if(count > 100)
                    throw new Exception("Unknown error while creating the document");
            }
        }


    }
}
