/*
 * Finds install directories and, in each one, loads a utilities assembly by reflection and calls
 * its public static registration method. Candidate directories come from environment variables
 * whose names start with an architecture-dependent prefix, merged with key/value pairs returned by
 * a static property getter in an integrator assembly that sits beside the executing assembly. The
 * merged list is built on the first call to the public Invoke and cached in a static field for
 * later calls. Failures while locating types and methods yield null instead of throwing, but
 * exceptions raised by the registration method itself propagate to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
namespace Zentevik.EvvaVex.Private.Base.Utilities.PIIInvoker
{
    public static  class PIIInvoker
    {
        private const string systemIntegratorAssembly = "Zentevik.EvvaVex.SystemIntegrator.dll";
        private const string piiEnvironmentClassName = "Zentevik.EvvaVex.SystemIntegrator.Environment.PIIEnvironment";
        private const string installPathMethodName = "get_InstallPaths";

        private const string baseUtilities = "Zentevik.EvvaVex.Private.Base.Utilities.dll";
        private const string assemblyResolverClassName = "Zentevik.EvvaVex.Private.Base.Utilities.Brokering.AssemblyResolver";
        private const string registerForAssemblyResolutionMethodName = "RegisterForAssemblyResolution";

        /// <summary>
        /// A 64-bit process (IntPtr.Size 8) gets "INSTALL_PATH_MIP_X64_". Otherwise it gets
        /// "INSTALL_PATH_MIP_", which also prefixes the X64 names, so a 32-bit process matches
        /// those variables as well.
        /// </summary>
        private static string InstallPathVariablePrefix
        {
            get
            {
                string prefix = "INSTALL_PATH_MIP_";

                if (IntPtr.Size == 8) //x64 bit machine
                    prefix = prefix + "X64_";
                return prefix;
            }
        }

        /// <summary>
        /// Null until the first public Invoke fills it. After that it is reused and never
        /// refreshed.
        /// </summary>
        private static
        IList<KeyValuePair<string, string>> installPaths = null;
        /// <summary>
        /// Environment entries come first, then integrator entries are appended. Contains compares
        /// both key and value, so the same name with a different path is added twice.
        /// </summary>
        static IList<KeyValuePair<string, string>> FetchInstallPaths()
        {
            IList<KeyValuePair<string, string>> installPathList = new List<KeyValuePair<string, string>>();
            IDictionary variableList = Environment.GetEnvironmentVariables();
                foreach(DictionaryEntry variable in variableList)
                {
                    string name =  variable.Key as string;
                    if(name != null && name.StartsWith(InstallPathVariablePrefix))
                    {
                        // The value is null when the environment value is not a string. Invoke
                        // later skips such entries through IsNullOrEmpty.
                        installPathList.Add(new KeyValuePair<string, string>(name, variable.Value as string));
                    }
                }

            IList<KeyValuePair<string, string>> installPathsFromSystemIntegrator = FetchInstallPathsFromSystemIntegrator();
            if (installPathsFromSystemIntegrator != null && installPathsFromSystemIntegrator.Count > 0)
            {
                for (int i = 0; i < installPathsFromSystemIntegrator.Count; i++)
                {
                    KeyValuePair<string, string> keyValuePair = installPathsFromSystemIntegrator[i];
                    if (!installPathList.Contains(keyValuePair))
                    {
                        installPathList.Add(keyValuePair);
                    }
                }
            }
            return installPathList;
        }

        /// <summary>
        /// Returns null if the assembly, type or getter is missing, if the getter returns something
        /// that is not an IList of string pairs, or if anything throws.
        /// </summary>
        private static
        IList<KeyValuePair<string, string>> FetchInstallPathsFromSystemIntegrator()
        {
            IList<KeyValuePair<string, string>> installPathList = null;
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string directory = Path.GetDirectoryName(executingAssembly.Location);
            string pathToSystemIntegratorAssembly = (directory + Path.DirectorySeparatorChar + systemIntegratorAssembly);
            try
            {
                MethodInfo methodInfo = GetMethodInfo(pathToSystemIntegratorAssembly, piiEnvironmentClassName, installPathMethodName);
                if (methodInfo != null)
                {
                    // The getter is static, so it is invoked with no target and no arguments.
                    object result = methodInfo.Invoke(null, null);
                    if (result != null)
                    {
                        installPathList = result as IList<KeyValuePair<string, string>>;
                    }
                }
            }
            catch (Exception)
            {
            }
            return installPathList;
        }
        /// <summary>
        /// Looks up only public static members. It returns null if the type or method is not found
        /// or if loading throws.
        /// </summary>
        private static MethodInfo GetMethodInfo(string assemblyPath, string className, string methodName)
        {
            MethodInfo methodInfo = null;

            try
            {
                Assembly assembly = Assembly.LoadFrom(assemblyPath);
                Type type = assembly.GetType(className);

                if (type != null)
                {
                    methodInfo = type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
                }
            }
            catch (Exception)
            {
            }

            return methodInfo;
        }
        /// <summary>
        /// Joins the directory and the utilities file name. Exceptions thrown inside the
        /// registration method are not caught here.
        /// </summary>
        private static void Invoke(string path)
        {
            string baseUtilitiesPath = (path + Path.DirectorySeparatorChar + baseUtilities);
            MethodInfo methodInfo = GetMethodInfo(baseUtilitiesPath, assemblyResolverClassName, registerForAssemblyResolutionMethodName);
            if (methodInfo != null)
            {
                methodInfo.Invoke(null, null);
            }
        }
        public static void Invoke()
        {
            if (installPaths == null)
            {
                installPaths = FetchInstallPaths();
            }

            if (installPaths != null && installPaths.Count > 0)
            {
                // Each directory is visited in list order, so one path listed under two names is
                // registered twice.
                foreach (var item in installPaths)
                {
                    if(!string.IsNullOrEmpty(item.Value))
                        Invoke(item.Value);
                }
            }
            else
            { // IF no installpath found, still try in same folder
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                string directory = Path.GetDirectoryName(executingAssembly.Location);
                Invoke(directory);
            }
        }
    }
}
