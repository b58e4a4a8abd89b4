/*
 * Maps a sequence of command-line arguments to another sequence of arguments.
 */
using System.Collections.Generic;

namespace ScaResolver.Configuration;

public interface ICommandLineArgumentsProcessor
{
    IEnumerable<string> Process(IEnumerable<string> arguments);
}
