/*
 * Rethrows the root cause of nested Autofac resolution errors with its original stack trace, and
 * it always throws.
 */
using System.Runtime.ExceptionServices;
using Autofac.Core;

namespace Peldera.Infra;

public static class AutofacExtensions
{
    public static void HandleAndThrow(this DependencyResolutionException dependencyResolutionException)
    {
        while (dependencyResolutionException.InnerException is DependencyResolutionException)
        {
            dependencyResolutionException = (DependencyResolutionException) dependencyResolutionException.InnerException;
        }

        var innerException = dependencyResolutionException.InnerException;
        // For example, a resolution error wrapping another that wraps an InvalidOperationException
        // throws that InvalidOperationException; an innermost resolution error with no inner
        // exception rethrows itself.
        var exceptionToThrow = innerException ?? dependencyResolutionException;

        ExceptionDispatchInfo.Capture(exceptionToThrow).Throw();
    }
}
