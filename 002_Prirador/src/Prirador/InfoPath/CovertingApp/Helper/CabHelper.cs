/*
 * Packs a directory into a cabinet file and unpacks a cabinet into a directory with the deployment
 * compression library.
 */
using System;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;

namespace Prirador.InfoPath.CovertingApp.Helper {
    static class CabHelper {
        internal static void CompressDirectory(string dirPath, string outPath) {
            Validation.NotNullOrEmpty(dirPath, "DirPath");
            Validation.NotNullOrEmpty(outPath, "OutPath");

            CabInfo cab = new CabInfo(outPath);
            // The true argument includes subdirectories, and the progress callback does nothing.
            cab.Pack(
                dirPath,
                true,
                CompressionLevel.Normal,
                (sender, args) => { }
            );
        }

        internal static void DecompressCabinet(string cabPath, string outPath) {
            Validation.NotNullOrEmpty(cabPath, "CabPath");
            Validation.NotNullOrEmpty(outPath, "OutPath");

            // A missing cabinet is reported as an ArgumentException before unpacking starts.
            if(!System.IO.File.Exists(cabPath)) {
                throw new ArgumentException(string.Format("Cabinet file {0} not found", cabPath));
            }
            CabInfo cab = new CabInfo(cabPath);
            cab.Unpack(outPath);
        }
    }
}
