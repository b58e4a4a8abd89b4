/*
 * Declares how the image-resolver CLI is run and how its presence is checked.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.Docker.ImageResolver.CommandExecutor;

public interface IImageResolverCommandExecutor
{
    Task<CommandResult> InvokeCli(string command);
    
    Task<bool> IsImageResolverCliExists();
}
