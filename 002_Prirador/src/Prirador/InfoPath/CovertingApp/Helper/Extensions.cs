/*
 * Splits a backslash-separated login into its parts and copies a stream into memory.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Prirador.InfoPath.CovertingApp.Helper
{
    internal static class Extensions {
        /// <summary>
        /// The greedy match keeps everything before the last backslash: "a\b\c" gives "a\b", and no
        /// backslash gives an empty result.
        /// </summary>
        public static string GetDomain(this String login) {
            return Regex.Match(login, @".*(?=\\)").ToString();
        }

        public static string GetLogin(this string login) {
            // Drops everything up to and including the last backslash, so "a\b\c" gives "c".
            return Regex.Replace(login, @".*\\", "");
        }

        public static MemoryStream ToMemoryStream(this Stream stream)
        {
            var result = new MemoryStream();
            stream.CopyTo(result);
            // Copying starts at the source's current position; the copy is rewound so readers
            // start at its beginning.
            result.Position = 0;
            return result;
        }
    }
}
