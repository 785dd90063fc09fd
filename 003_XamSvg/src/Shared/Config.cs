/*
 * Holds process-wide settings: a list of assemblies to search for embedded resources, a license
 * string and an optional logger. ResourceAssembly reads the first entry of that list, and its
 * setter appends to it without adding duplicates. AddResourceAssembly does the same for several
 * assemblies at once under a lock. NativeLogger hands back a no-op logger when none is set, while
 * HasNativeLogger tells whether one was really assigned.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace XamSvg.Shared
{
    public static class Config
    {
        private static readonly object Sync = new object();

        public static List<Assembly> ResourceAssemblies;

        public static Assembly ResourceAssembly
        {
            // Returns null when the list was never created or is empty.
            get => ResourceAssemblies?.FirstOrDefault();
            set
            {
                // Null assignments are ignored, and setting a value never removes earlier entries:
                // setting A then B leaves [A, B] and the getter still returns A.
                if (value != null)
                {
                    if (ResourceAssemblies == null)
                    {
                        ResourceAssemblies = new List<Assembly> { value };
                    }
                    else if (!ResourceAssemblies.Contains(value))
                    {
                        ResourceAssemblies.Add(value);
                    }
                }
            }
        }

        #region 9_svg

        public static void AddResourceAssembly(params Assembly[] assemblies)
        {
            lock (Sync)
            {
                if (ResourceAssemblies == null)
                {
                    // The first call copies the array as given, so duplicates within that first
                    // batch are kept; later calls add only assemblies not already listed.
                    ResourceAssemblies = new List<Assembly>(assemblies);
                }
                else
                {
                    foreach (var item in assemblies)
                    {
                        if (!ResourceAssemblies.Contains(item))
                        {
                            ResourceAssemblies.Add(item);
                        }
                    }
                }
            }
        }

        public static string License { get; set; }

        private static ILogger nativeLogger;

        public static ILogger NativeLogger
        {
            // Falls back to NullLogger.Instance, so callers can log without a null check.
            get => nativeLogger ?? NullLogger.Instance;
            set => nativeLogger = value;
        }

        public static bool HasNativeLogger => nativeLogger != null;

        #endregion
    }
}
