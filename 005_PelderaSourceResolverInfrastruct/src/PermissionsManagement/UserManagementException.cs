/*
 * An exception that carries only a message, with no inner exception.
 */
using System;

namespace Peldera.SourceResolver.Infrastructure.PermissionsManagement;

public sealed class UserManagementException : Exception
{
    public UserManagementException(string message) : base(message)
    {
    }
}
