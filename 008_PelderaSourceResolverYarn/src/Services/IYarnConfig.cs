/*
 * Declares two asynchronous steps over Yarn config files: cleaning them and building proxies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Yarn.Services;

public interface IYarnConfig
{
    Task CleanYarnConfig(IEnumerable<string> configFiles);

    Task BuildProxies(IEnumerable<string> configFiles);
}
