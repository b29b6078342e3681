// Stand-in for the product's utilities assembly, which can't be had here: only the assembly
// resolver that PIIInvoker calls. It resolves the program's missing assemblies from its own folder.
using System;
using System.IO;
using System.Reflection;
namespace Zentevik.EvvaVex.Private.Base.Utilities.Brokering
{
    public static class AssemblyResolver
    {
        public static void RegisterForAssemblyResolution()
        {
            string directory = Path.GetDirectoryName(typeof(AssemblyResolver).Assembly.Location);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string path = Path.Combine(directory, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
        }
    }
}
