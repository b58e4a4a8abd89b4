/*
 * JSON wrapper whose "installed" array becomes the dependency list, which stays null if the array
 * is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Composer.Models;
public class ComposerShowOutput
{
    [JsonProperty("installed")]
    public List<ComposerDependency> Dependencies { get; set; }
}
