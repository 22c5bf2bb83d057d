/*
 * Finds, runs and records the bootstrappers that set up REST services, discovering them from the
 * web application's bin folder when none are passed. A run has phases: PreInitialize on all,
 * Initialize on all, one ScanAndRegisterServices per collected assembly, then PostInitialize on
 * all. Each processed bootstrapper is added to a static list that later runs consult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SimpleRest.Core
{
    public static class RestBootstrapperUtility
    {
        /// <summary>
        /// Process-wide record of bootstrappers already run; Contains uses each instance's Equals,
        /// so a new instance of the same class counts as unrecorded unless Equals is overridden.
        /// </summary>
        private static List<IRestBootstrapper> RegisteredBootstrappers = new List<IRestBootstrapper>();
        /// <summary>
        /// Initializes all rest bootstrappers
        /// </summary>
        /// <param name="bootstrappers"></param>
        public static void InitializeAllRestBootstrappers(bool ignorePreviouslyInitialized = true, bool ignoreAssemblyResolveErrors = true, params IRestBootstrapper[] bootstrappers)
        {
            // If the bin scan also yields null, a null argument returns at the next check, while
            // an empty array runs the loops below over nothing.
            if (bootstrappers == null || bootstrappers.Count() == 0)
            {
                var allBootstrappers = GetAllRestBootstrappers(ignoreAssemblyResolveErrors);
                if (allBootstrappers != null)
                    bootstrappers = allBootstrappers.ToArray();
            }
            if (bootstrappers == null)
                return;

            #region PreInitialize

            foreach (var bootstrapper in bootstrappers)
            {
                // The test reduces to ignorePreviouslyInitialized or not yet recorded: with the
                // default true every bootstrapper runs again, and only false skips recorded ones;
                // the other phases use the same test.
                if (ignorePreviouslyInitialized ||
                    (!ignorePreviouslyInitialized && !RegisteredBootstrappers.Contains(bootstrapper)))
                {
                    bootstrapper.PreInitialize();
                }
            }
            #endregion
            #region Initialize
            // Maps each assembly to the Configuration of the first bootstrapper listing it, so
            // each assembly is scanned once.
            var assemblyConfigurations = new Dictionary<Assembly, Configuration>();
            foreach (var bootstrapper in bootstrappers)
            {
                if (ignorePreviouslyInitialized || !RegisteredBootstrappers.Contains(bootstrapper))
                {
                    Configuration configurationObjectToBeApplied = null;
                    var eventArgs = new ApplicationExecutionEventArgs();
                    // The bootstrapper passes itself as sender; its ServicesToRegister entries are
                    // registered immediately, before any assembly scan.
                    bootstrapper.Initialize(bootstrapper, eventArgs);
                    foreach (var srvType in eventArgs.ServicesToRegister)
                    {
                        ServiceDiscoveryFactory.RegisterService(srvType.Key, srvType.Value);
                    }

                    // Falls back to ScanAndRegisterConfiguration, then to a default Configuration,
                    // so no collected assembly gets null.
                    if (configurationObjectToBeApplied == null)
                        configurationObjectToBeApplied = eventArgs.ScanAndRegisterConfiguration;

                    if (configurationObjectToBeApplied == null)
                        configurationObjectToBeApplied = new Configuration();

                    // Skips only assembly collection; this bootstrapper's services are already
                    // registered.
                    if (eventArgs.Assembilies == null) continue;
                    foreach (var item in eventArgs.Assembilies)
                    {
                        if (!assemblyConfigurations.ContainsKey(item))
                            assemblyConfigurations.Add(item, configurationObjectToBeApplied);
                    }
                }
            }

            // Scanning waits until every Initialize has run, so each assembly's configuration is
            // fixed first.
            foreach (var assemb in assemblyConfigurations.Keys)
            {
                ServiceDiscoveryFactory.ScanAndRegisterServices(assemblyConfigurations[assemb], assemb);
            }
            #endregion
            #region PostInitialize
            foreach (var bootstrapper in bootstrappers)
            {
                if ((ignorePreviouslyInitialized ||
                     (!ignorePreviouslyInitialized && !RegisteredBootstrappers.Contains(bootstrapper))))
                {
                    bootstrapper.PostInitialize();
                }
            }
            #endregion
            #region Mark Applications as Initialized

            // Recording happens only if all phases finish without throwing, and adds no
            // duplicates.
            foreach (var bootstrapper in bootstrappers)
            {
                if (!RegisteredBootstrappers.Contains(bootstrapper)) RegisteredBootstrappers.Add(bootstrapper);
            }

            #endregion
        }
        /// <summary>
        /// Initializes all rest bootstrappers
        /// </summary>
        /// <param name="bootstrappers"></param>
        public static void InitializeAllRestBootstrappers(params IRestBootstrapper[] bootstrappers)
        {
            // Uses the defaults: rerun recorded bootstrappers and ignore assembly load and
            // creation errors.
            InitializeAllRestBootstrappers(true, true, bootstrappers);
        }

        /// <summary>
        /// Creates an instance of every non-abstract type in the given assembilies that implements the IRestBootstrapper interface
        /// </summary>
        /// <param name="assembilies">If null or empty, null is returned</param>
        /// <returns></returns>
        public static List<IRestBootstrapper> GetAllRestBootstrappers(bool ignoreAssemblyResolveErrors = true, params Assembly[] assembilies)
        {
            // Returns null, not an empty list, for no assemblies.
            if (assembilies == null || assembilies.Length == 0)
                return null;
            var results = new List<IRestBootstrapper>();

            foreach (var assembly in assembilies)
            {
                try
                {
                    foreach (var type in assembly.GetTypes())
                    {
                        // Matches the interface by full name; interfaces count as abstract and are
                        // skipped, and each match is built through its public parameterless
                        // constructor.
                        if (type.GetInterface(typeof(IRestBootstrapper).FullName) != null && !type.IsAbstract)
                        {
                            // One that cannot be created is skipped alone when errors are ignored.
                            try
                            {
                                results.Add(Activator.CreateInstance(type) as IRestBootstrapper);
                            } catch (Exception) {
                                // A rethrown error here is caught by the outer handler and wrapped
                                // in an ApplicationException naming the assembly.
                                if(ignoreAssemblyResolveErrors == false)
                                    throw;
                            }
                        }
                    }
                } catch (Exception x) {
                    // When errors are ignored, a GetTypes failure skips the whole assembly.
                    if(ignoreAssemblyResolveErrors == false)
                        throw new ApplicationException(string.Format("Unable to load assembly types for {0}.", assembly.FullName), x);
                }
            }
            return results;
        }
        /// <summary>
        /// Creates an instance of every non-abstract type in the given assembilies that implements the IRestBootstrapper interface
        /// </summary>
        /// <param name="assembilies">If null or empty, null is returned</param>
        /// <returns></returns>
        public static List<IRestBootstrapper> GetAllRestBootstrappers(params Assembly[] assembilies)
        {
            return GetAllRestBootstrappers(true, assembilies);
        }
        /// <summary>
        /// Gets all restbootstrappers from all assembilies in the /bin folder relative to the root of the application
        /// </summary>
        /// <returns></returns>
        public static List<IRestBootstrapper> GetAllRestBootstrappers(bool ignoreAssemblyResolveErrors = true) {
            // Needs a current HttpContext to map "~/bin" to a physical folder.
            var binDir = new DirectoryInfo(System.Web.HttpContext.Current.Server.MapPath("~/bin"));

            if (binDir.Exists)
            {
                // Starts from loaded assemblies, dropping names beginning with System, Microsoft
                // or App_global.asax.
                var allAssembilies = AppDomain.CurrentDomain.GetAssemblies().Where(d => {
                    return !d.FullName.StartsWith("System") && !d.FullName.StartsWith("Microsoft") && !d.FullName.StartsWith("App_global.asax");
                }).ToList();
                foreach (var file in binDir.GetFiles("*.dll"))
                {
                    // Compares the simple name before the first comma with the file name minus
                    // ".dll", e.g. "Shop.Api, Culture=neutral" matches Shop.Api.dll, so only
                    // unloaded files go through LoadFrom.
                    if(!allAssembilies.Any(d => d.FullName.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries)[0] == file.Name.Replace(".dll", "")))
                    {
                        var assmbly = Assembly.LoadFrom(file.FullName);
                        allAssembilies.Add(assmbly);
                    }
                }
                return RestBootstrapperUtility.GetAllRestBootstrappers(ignoreAssemblyResolveErrors, allAssembilies.ToArray());
            }

            return null;
        }

    }
}
