/*
 * Finds an embedded resource in an assembly by the end of its manifest name and returns it as a
 * stream, a byte array or a string. The manifest names are read once per assembly full name and
 * kept in a thread-safe dictionary. The byte and string helpers both go through the stream lookup
 * and return null when it finds nothing.
 */
using System;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace XamSvg.Shared.Utils
{
    public static class ResourceLoader
    {
        private static readonly ConcurrentDictionary<string, string[]> CacheAssemblyResourceNames = new ConcurrentDictionary<string, string[]>();

        public static Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            if (assembly == null || string.IsNullOrWhiteSpace(resourceFileName))
            {
                return null;
            }

            #region cache
            // Two threads may both miss and read the names at once; the later write just replaces
            // the entry with an equal array.
            if (!CacheAssemblyResourceNames.TryGetValue(assembly.FullName, out var assemblyResourceNames))
            {
                assemblyResourceNames = assembly.GetManifestResourceNames();
                CacheAssemblyResourceNames[assembly.FullName] = assemblyResourceNames;
            }
            #endregion

            // Matching is a case-insensitive suffix test, so "logo.svg" matches both
            // "App.Images.logo.svg" and "App.Images.mylogo.svg". Sorting by length difference then
            // picks the shortest name, here the first, and ties keep manifest order.
            var resourceNames = assemblyResourceNames
                .Where(x => x.EndsWith(resourceFileName, StringComparison.CurrentCultureIgnoreCase))
                .OrderBy(x => Math.Abs(resourceFileName.Length - x.Length)).ToList();
            if(resourceNames.Count == 0)
            {
                return null;
            }
            else
            {
                return assembly.GetManifestResourceStream(resourceNames.First());
            }
        }

        public static byte[] GetEmbeddedResourceBytes(Assembly assembly, string resourceFileName)
        {
            var stream = GetEmbeddedResourceStream(assembly, resourceFileName);
            if (stream == null)
            {
                return null;
            }

            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static string GetEmbeddedResourceString(Assembly assembly, string resourceFileName)
        {
            var stream = GetEmbeddedResourceStream(assembly, resourceFileName);
            if (stream == null)
            {
                return null;
            }

            // Disposing the reader also closes the resource stream; StreamReader detects a byte
            // order mark and otherwise reads UTF-8.
            using (var reader = new StreamReader(stream))
            {
                var result = reader.ReadToEnd();
                return result;
            }
        }
    }
}
