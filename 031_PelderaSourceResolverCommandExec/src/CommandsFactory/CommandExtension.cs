using System;

namespace Peldera.SourceResolver.CommandExecution.Container.CommandsFactory
{
    /// <summary>
    /// Represents an extension class for converting string commands to be executed in a container.
    /// </summary>
    public static class CommandExtension
    {
        /// <summary>
        /// Wraps the command to be executed with single quotes.
        /// </summary>
        /// <param name="commandToExecute">The command to be executed.</param>
        /// <returns>The string with command wrapped with single quotes.</returns>
        public static string WrapWithSingleQuotes(this string commandToExecute)
        {
            // Each single quote becomes '\'' (close quote, escaped quote, reopen) so the whole
            // command stays one single-quoted bash argument. Example: it's becomes 'it'\''s'.
            return $"'{commandToExecute.Replace(@"'", @"'\''")}'";
        }
    }
}
