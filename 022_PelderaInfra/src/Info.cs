/*
 * Process and entry-assembly facts are read once at type initialization; ProcessFilePath and
 * Version are null when no main module or entry assembly is available.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Peldera.Infra
{
    public static class Info
    {
        public static string ProcessDirectoryPath { get; } = AppDomain.CurrentDomain.BaseDirectory;

        public static string ProcessFilePath { get; } = Process.GetCurrentProcess().MainModule?.FileName;

        public static int ProcessId { get; } = Process.GetCurrentProcess().Id;

        public static string ProcessName { get; } = Process.GetCurrentProcess().ProcessName;

        public static Version Version { get; } = Assembly.GetEntryAssembly()?.GetName().Version;
    }
}
