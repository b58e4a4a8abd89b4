/*
 * Configuration that carries only the service's name.
 */
namespace Peldera.MessageAccessInfra.Configuration;

public interface IMessageConfiguration
{
    string ServiceName { get; }
}
