using Newtonsoft.Json.Linq;

namespace ImageResolver.BusinessLogic.Os;

public interface IOsInfoProvider
{
    /// <summary>
    /// The distribution of an image from syft's "distro" section, as "id:version" ("debian:12").
    /// </summary>
    string GetDistribution(JObject syftDistro);
}
