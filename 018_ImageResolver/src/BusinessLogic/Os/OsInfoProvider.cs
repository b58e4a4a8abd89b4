/*
 * Builds "id:version" from syft's distro object, taking id, else name, and versionID, else
 * version. A null object or a missing id gives null, and a missing version gives only the id.
 */
using Newtonsoft.Json.Linq;

namespace ImageResolver.BusinessLogic.Os;

public class OsInfoProvider : IOsInfoProvider
{
    public string GetDistribution(JObject syftDistro)
    {
        var id = syftDistro?.Value<string>("id") ?? syftDistro?.Value<string>("name");
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        var version = syftDistro.Value<string>("versionID") ?? syftDistro.Value<string>("version");
        return string.IsNullOrWhiteSpace(version) ? id : $"{id}:{version}";
    }
}
