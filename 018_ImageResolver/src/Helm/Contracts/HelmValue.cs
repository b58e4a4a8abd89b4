namespace ImageResolver.Helm.Contracts;

/// <summary>
/// One scalar of a Helm values file: its path as a template refers to it ("Values.image.tag") and
/// its value.
/// </summary>
public class HelmValue
{
    public string Property { get; set; }
    public string Value { get; set; }
}
