/*
 * Reads embedded resources and assembly-level attributes from the assembly that called these
 * helpers, because both use Assembly.GetCallingAssembly rather than this library's own assembly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Peldera.Infra
{
    public static class AssemblyUtils
    {
        public static Stream GetEmbeddedResource(string relativePath)
        {
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);

            var assembly = Assembly.GetCallingAssembly();

            // Manifest names are dot-separated, so "Templates\mail.html" becomes
            // "Templates.mail.html" and matches any name ending that way; the first match wins,
            // and no match throws FileNotFoundException.
            return assembly.GetManifestResourceNames()
                .Where(a => a.EndsWith(relativePath.Replace('\\', '.')))
                .FirstOrNone()
                .Case(a => assembly.GetManifestResourceStream(a), 
                                    () => throw new FileNotFoundException($"{nameof(GetEmbeddedResource)} failed [{nameof(relativePath)}={relativePath}]"));
        }

        public static IReadOnlyCollection<T> GetCustomAssemblyAttribute<T>()
        {
            return Assembly.GetCallingAssembly().GetCustomAttributes(typeof(T), false).Cast<T>().ToList();
        }
    }
}
