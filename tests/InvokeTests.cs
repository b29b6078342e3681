using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each case runs its own copy of the built example, since Invoke keeps its list for the whole process.
public class InvokeTests
{
    const string utilities = "Zentevik.EvvaVex.Private.Base.Utilities";
    const string integrator = "Zentevik.EvvaVex.SystemIntegrator";

    // The output folder of another project, built in the same configuration as this one.
    static string Output(string project) => AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine(project, "bin"));

    static string Stub(string name) => Path.Combine(Output(Path.Combine("stubs", name)), name + ".dll");

    static string CopyInto(string folder, string file) { File.Copy(file, Path.Combine(folder, Path.GetFileName(file))); return folder; }

    // Puts the utilities stand-in and this test assembly, which the example doesn't ship, in the folder.
    static string Install(string folder) => CopyInto(CopyInto(folder, Stub(utilities)), typeof(InvokeTests).Assembly.Location);

    static string NewFolder() => Directory.CreateTempSubdirectory().FullName;

    static string ExampleCopy() => Directory.GetFiles(Output("example")).Aggregate(NewFolder(), CopyInto);

    static string Expected(string folder) => "Tests: " + Path.Combine(folder, "Tests.dll") + "\nMissing: not found\n";

    // Runs the example in that folder with only these install variables and returns what it prints.
    static string Run(string example, params (string Name, string Value)[] variables)
    {
        var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(example, "Example.dll"), "Tests", "Missing" }) { RedirectStandardOutput = true };
        foreach (string name in start.Environment.Keys.Where(key => key.StartsWith("INSTALL_PATH_MIP_")).ToList())
            start.Environment.Remove(name);
        foreach (var variable in variables)
            start.Environment[variable.Name] = variable.Value;
        using Process process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    [Fact]
    public void EnvironmentFolderResolvesAndEmptyOneIsSkipped()
    {
        string folder = Install(NewFolder());
        Assert.Equal(Expected(folder), Run(ExampleCopy(), ("INSTALL_PATH_MIP_X64_A", folder), ("INSTALL_PATH_MIP_X64_B", "")));
    }

    [Fact]
    public void IntegratorFolderBesideLibraryResolves()
    {
        string folder = Install(NewFolder());
        string example = CopyInto(ExampleCopy(), Stub(integrator));
        File.WriteAllText(Path.Combine(example, "InstallPaths.txt"), "A=" + folder + "\n");
        Assert.Equal(Expected(folder), Run(example));
    }

    [Fact]
    public void PlainVariableIsNotUsedIn64BitProcessAndOwnFolderIs()
    {
        string example = Install(ExampleCopy());
        Assert.Equal(Expected(example), Run(example, ("INSTALL_PATH_MIP_A", Install(NewFolder()))));
    }
}
