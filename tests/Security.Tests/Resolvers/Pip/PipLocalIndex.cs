using System.Diagnostics;

namespace Security.Tests.Resolvers.Pip;

/// <summary>
/// A folder of wheels that stands in for PyPI (unreachable here): pip is pointed at it with
/// "--no-index --find-links". It holds alpha 1.0 (requires beta), beta 2.0, gamma 0.5, and the
/// resolver's own tools pipdeptree and graphviz, built from Debian's python3-pipdeptree and
/// python3-graphviz with Debian's python3 (python3-pip, python3-setuptools, python3-wheel).
/// </summary>
public static class PipLocalIndex
{
    /// <summary>Debian's python3 first, so "python3" is the one with virtualenv and pip.</summary>
    public static readonly string SystemPath = "/usr/bin:/bin:" + Environment.GetEnvironmentVariable("PATH");

    /// <summary>Debian ships pipdeptree 2.2.0; the resolver is told to install that version.</summary>
    public const string PipDepTreeVersion = "2.2.0";

    private static readonly Lazy<string> s_folder = new(Build);

    public static string Folder => s_folder.Value;

    public static string PipParameters => $"--no-index --find-links {Folder}";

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

        var graphviz = Path.Combine(sources, "graphviz");
        Directory.CreateDirectory(graphviz);
        File.WriteAllText(Path.Combine(graphviz, "setup.py"),
            "from setuptools import setup, find_packages\nsetup(name='graphviz', version='0.20.1', packages=find_packages())\n");
        CopyFolder("/usr/lib/python3/dist-packages/graphviz", Path.Combine(graphviz, "graphviz"));

        foreach (var project in Directory.GetDirectories(sources))
        {
            Run("/usr/bin/python3", "-m", "pip", "wheel", "-q", "--no-deps", "--no-build-isolation", "--no-index", "-w", index, project);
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

    public static void Run(string program, params string[] args)
    {
        var startInfo = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }

        startInfo.Environment["PATH"] = SystemPath;
        using var process = Process.Start(startInfo)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"{program} {string.Join(' ', args)} failed: {output}{error.Result}");
        }
    }
}
