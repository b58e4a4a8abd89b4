namespace Security.Tests.Resolvers.Pip;

/// <summary>
/// A folder of wheels that stands in for PyPI (unreachable here): pip is pointed at it with
/// "--no-index --find-links". It holds alpha 1.0 (requires beta), beta 2.0, gamma 0.5, and the
/// resolver's own tools pipdeptree, graphviz and importlib_metadata, built from Debian's
/// python3-pipdeptree, python3-graphviz, python3-importlib-metadata, python3-zipp and
/// python3-more-itertools with Debian's python3 (python3-pip, python3-setuptools, python3-wheel).
/// </summary>
public static class PipLocalIndex
{
    /// <summary>Debian ships pipdeptree 2.2.0; the resolver is told to install that version.</summary>
    public const string PipDepTreeVersion = "2.2.0";

    private static readonly Lazy<string> s_folder = new(Build);

    public static string Folder => s_folder.Value;

    public static string PipParameters => $"--no-index --find-links {Folder}";

    /// <summary>
    /// For PIP_FIND_LINKS: the index and Debian's setuptools and wheel wheels, which pip needs to
    /// build a local project in isolation.
    /// </summary>
    public static string FindLinks => $"{Folder} /usr/share/python-wheels";

    private static string Build()
    {
        var root = Directory.CreateTempSubdirectory("pip-index-").FullName;
        var sources = Path.Combine(root, "src");
        var index = Path.Combine(root, "index");
        Directory.CreateDirectory(index);

        Project(sources, "alpha", "1.0", "\"beta>=2.0\"");
        Project(sources, "beta", "2.0", "");
        Project(sources, "gamma", "0.5", "");

        // Debian's pipdeptree 2.2.0 still reads graphviz.backend.FORMATS, which graphviz 0.18 moved
        // to graphviz.FORMATS; pipdeptree 2.2.1 made the same change.
        var pipdeptree = Project(sources, "pipdeptree", PipDepTreeVersion, "",
            "entry_points={'console_scripts': ['pipdeptree = pipdeptree:main']}, ");
        File.WriteAllText(Path.Combine(pipdeptree, "pipdeptree.py"),
            File.ReadAllText("/usr/lib/python3/dist-packages/pipdeptree.py")
                .Replace("backend.FORMATS", "__import__('graphviz').FORMATS"));

        PackageProject(sources, "graphviz", "0.20.1", "");
        // The setup-tools flow reads extras through importlib_metadata. Debian's zipp 1.0 imports
        // more_itertools, which zipp's own wheel carries here so that uninstalling zipp leaves
        // nothing behind (the zipp on PyPI has no dependencies).
        PackageProject(sources, "importlib_metadata", "4.12.0", "'zipp>=0.5'");
        var zipp = Project(sources, "zipp", "1.0.0", "", "packages=['more_itertools'], ");
        File.Copy("/usr/lib/python3/dist-packages/zipp.py", Path.Combine(zipp, "zipp.py"), overwrite: true);
        CopyFolder("/usr/lib/python3/dist-packages/more_itertools", Path.Combine(zipp, "more_itertools"));

        foreach (var project in Directory.GetDirectories(sources))
        {
            OfflineRun.RunTool("/usr/bin/python3", null, null, "-m", "pip", "wheel", "-q", "--no-deps", "--no-build-isolation", "--no-index", "-w", index, project);
        }

        return index;
    }

    private static string Project(string sources, string name, string version, string requires, string extra = "")
    {
        var folder = Path.Combine(sources, name);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, name + ".py"), "");
        File.WriteAllText(Path.Combine(folder, "setup.py"),
            $"from setuptools import setup\nsetup(name='{name}', version='{version}', py_modules=['{name}'], {extra}install_requires=[{requires}])\n");
        return folder;
    }

    /// <summary>A project around a package folder that Debian installed.</summary>
    private static void PackageProject(string sources, string name, string version, string requires)
    {
        var folder = Path.Combine(sources, name);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "setup.py"),
            $"from setuptools import setup, find_packages\nsetup(name='{name}', version='{version}', packages=find_packages(), install_requires=[{requires}])\n");
        CopyFolder($"/usr/lib/python3/dist-packages/{name}", Path.Combine(folder, name));
    }

    private static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from, "*.py"))
        {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }

        foreach (var folder in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != "__pycache__"))
        {
            CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
