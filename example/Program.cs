/*
 * Runs the deployment library end to end from the command line. It checks the arguments, composes
 * the engines through MEF from two assemblies, and reports whether IIS and Web Deploy are
 * installed. It then deploys the package twice, first with the dry-run flag and then for real.
 * Next it sets up and restarts the application's pool and lists the applications found for the
 * package. Any exception ends the run with exit code 1, and too few arguments give exit code 2.
 */
namespace Scada.Common.Deployment.Example
{
    using System;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Linq;
    using Scada.Common.Deployment.Contracts.Models;
    using Scada.Common.Deployment.Enums.Models;
    using Scada.Common.Deployment.Models;
    using Scada.Common.Services;

    /// <summary>
    /// Deploys a package as a caller of the library does.
    /// Usage: Example.exe PACKAGE VERSION APPLICATION DLL-PATH [NAME=VALUE ...]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The four positional arguments are required, and every later argument is read as a
            // parameter.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: Example.exe PACKAGE VERSION APPLICATION DLL-PATH [NAME=VALUE ...]");
                return 2;
            }

            // The path is made absolute against the current directory, so "Shop.zip" run from
            // C:\work becomes C:\work\Shop.zip.
            string packagePath = Path.GetFullPath(args[0]);
            string applicationName = args[2];
            try
            {
                // Each argument is split at its first '=' only, so "Name=a=b" gives the value
                // "a=b". An argument without '=' makes p[1] throw, and the catch below turns that
                // into exit code 1.
                IPackageParameter[] parameters = args.Skip(4).Select(a => a.Split(new[] { '=' }, 2)).Select(p => new PackageParameter(p[0], p[1])).ToArray();
                // The catalog joins the engines' assembly with the services' assembly, so the
                // engines' imports can be met from either.
                var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(IDeploymentEngine).Assembly), new AssemblyCatalog(typeof(RegistryService).Assembly));
                using (var container = new CompositionContainer(catalog))
                {
                    var deploymentEngine = container.GetExportedValue<IDeploymentEngine>();
                    var iisEngine = container.GetExportedValue<IIisEngine>();
                    Console.WriteLine("IIS: {0}", container.GetExportedValue<IIisInstallCheck>().CheckIsIIsInstalled());
                    Console.WriteLine("Web Deploy installed: {0}", deploymentEngine.IsMsDeployInstalled());

                    // Both calls get the same parameters, so the dry-run counts can be set against
                    // the real ones.
                    Print("Dry run", deploymentEngine.Deploy(packagePath, applicationName, parameters, true));
                    Print("Deployment", deploymentEngine.Deploy(packagePath, applicationName, parameters, false));

                    iisEngine.CreateOrReuseAppPoolFromApplicationName(applicationName, ApplicationPoolRuntimeVersion.VERSION_4, true);
                    iisEngine.SetAuthenticationMode(applicationName, IisAuthenticationMode.Windows);
                    iisEngine.RestartAppPoolFromApplicationName(applicationName);
                    Console.WriteLine("Pool {0}: v4.0, integrated pipeline, Windows authentication, restarted", iisEngine.GetAppPoolNameFromApplicationName(applicationName));

                    // The package name is the file name without its extension, so C:\work\Shop.zip
                    // gives "Shop".
                    var packages = new[] { new Package(Path.GetFileNameWithoutExtension(packagePath), packagePath, args[1]) };
                    foreach (IApplication application in iisEngine.GetApplications(packages, args[3]))
                    {
                        // An application with no package is printed as "none".
                        Console.WriteLine("Application {0} at {1}: web engine {2}, version {3}, package {4}", application.DisplayName, application.Path,
                            application.IsWebEngine, application.WebEngineVersion, application.Package == null ? "none" : application.Package.PackageName);
                    }
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Prints a deployment's counts.
        /// </summary>
        private static void Print(string title, IDeploymentResult result)
        {
            Console.WriteLine("{0}: {1} added, {2} updated, {3} deleted, {4} parameter changes, {5} total changes, {6} errors, {7} warnings", title,
                result.ObjectsAdded, result.ObjectsUpdated, result.ObjectsDeleted, result.ParameterChanges, result.TotalChanges, result.Errors, result.Warnings);
        }
    }
}
