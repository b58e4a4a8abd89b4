/*
 * Rewrites raw arguments before parsing: "-h" becomes "--help", dash-prefixed keys get underscores
 * turned into dashes, and "key=value" is split at its first '=' into two arguments. For example
 * "--scan_path=a=b" yields "--scan-path" and " a=b", the value keeping a leading space; arguments
 * without a dash pass through unchanged.
 */
using System;
using System.Collections.Generic;

namespace ScaResolver.Configuration;

public class CommandLineArgumentsProcessor : ICommandLineArgumentsProcessor
{
    public IEnumerable<string> Process(IEnumerable<string> arguments)
    {
        var processed = new List<string>();

        foreach (var arg in arguments)
        {
            if (arg == "-h")
            {
                processed.Add("--help");
                // Anything after "-h" is dropped, so the parser sees only the help request.
                break;
            }
            
            if (arg.StartsWith("-"))
            {
                var parts = arg.Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                {
                    var key = parts[0].Replace("_", "-");
                    var value = " " + parts[1];
                    
                    processed.Add(key);
                    processed.Add(value);
                    continue;
                }
                
                processed.Add(arg.Replace("_", "-"));
                continue;
            }
            
            processed.Add(arg);
        }
        
        return processed;
    }
}
