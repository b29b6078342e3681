// Stand-in for the product's system integrator assembly, which can't be had here: only the list of
// install folders that PIIInvoker reads, taken from InstallPaths.txt beside this dll, NAME=folder a line.
using System.Collections.Generic;
using System.IO;
namespace Zentevik.EvvaVex.SystemIntegrator.Environment
{
    public static class PIIEnvironment
    {
        public static IList<KeyValuePair<string, string>> InstallPaths
        {
            get
            {
                IList<KeyValuePair<string, string>> installPathList = new List<KeyValuePair<string, string>>();
                string file = Path.Combine(Path.GetDirectoryName(typeof(PIIEnvironment).Assembly.Location), "InstallPaths.txt");
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int separator = line.IndexOf('=');
                        if (separator > 0)
                            installPathList.Add(new KeyValuePair<string, string>(line.Substring(0, separator), line.Substring(separator + 1)));
                    }
                }
                return installPathList;
            }
        }
    }
}
