namespace Scada.Common.Deployment.Models
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;

    using Microsoft.Web.Administration;

    using Scada.Common.Contracts.Services;
    using Scada.Common.Deployment.Contracts.Models;
    using Scada.Common.Deployment.Enums.Models;

    using ApplicationPool = Microsoft.Web.Administration.ApplicationPool;
    
    /// <summary>
    /// Control IIS
    /// </summary>
    /// <seealso cref="Scada.Common.Deployment.Contracts.Models.IIisEngine" />
    [Export(typeof(IIisEngine))]
    internal class IisEngine : IIisEngine
    {
        /// <summary>
        /// The install check
        /// </summary>
        private IIisInstallCheck installCheck;

        /// <summary>
        /// The environment service
        /// </summary>
        private IEnvironmentService environmentService;

        /// <summary>
        /// The default web site name
        /// </summary>
        private const string DEFAULT_WEB_SITE_NAME = "Default Web Site";

        /// <summary>
        /// The HTTPS label
        /// </summary>
        private const string HTTPS_LABEL = "https";

        /// <summary>
        /// The configuration security
        /// </summary>
        private const string CONFIG_SECURITY = "system.webServer/security/";

        /// <summary>
        /// The configuration authentication
        /// </summary>
        private const string CONFIG_AUTHENTICATION = "system.webServer/security/authentication/";

        /// <summary>
        /// Initializes a new instance of the <see cref="IisEngine" /> class.
        /// </summary>
        /// <param name="instChk">The instchk.</param>
        /// <param name="envSrv">The env SRV.</param>
        [ImportingConstructor]
        public IisEngine(IIisInstallCheck instChk, IEnvironmentService envSrv)
        {
            // The install check is injected so every engine operation that depends on IIS presence
            // asks the same source.
            installCheck = instChk;
            environmentService = envSrv;
        }

        /// <summary>
        /// Scans every applications in the WebSite (not only DefaultWebSite).
        /// - Web sub node : downloads a Scada web component
        /// - Root of "Default Web Site" : display server workspaces 
        /// </summary>
        /// <param name="availablePackages">The available packages.</param>
        /// <param name="requiredDllRelativePath">The required DLL relative path.</param>
        /// <returns></returns>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException">
        /// Scanning for the IIS deploy directories failed. A previous deployment may be faulty.
        /// or
        /// GetApplications() failed
        /// </exception>
        public System.Collections.Generic.IEnumerable<IApplication> GetApplications(
            System.Collections.Generic.IEnumerable<IPackage> availablePackages,
            string requiredDllRelativePath)
        {
            // Any failure is wrapped in IisEngineException. A missing directory gets its own
            // message, and every other exception gets a generic one.
            try
            {
                var res = new System.Collections.Generic.List<IApplication>();

                // When IIS is missing or too old, the result is an empty list rather than an
                // exception.
                if (CheckIsIIsInstalled() != IisInstallCheckStates.Found)
                {
                    return res;
                }

                using (ServerManager manager = new ServerManager())
                {
                    // Only "Default Web Site" is scanned. If that site is absent, the indexer's
                    // failure is wrapped by the generic catch.
                    foreach (var curApp in manager.Sites[DEFAULT_WEB_SITE_NAME].Applications)
                    {
                        foreach (var curVDir in curApp.VirtualDirectories)
                        {
                            // The physical path may contain environment variables such as
                            // %SystemDrive%, so it is expanded before building file paths.
                            string iisPath = environmentService.ExpandEnvironmentVariables(curVDir.PhysicalPath);

                            string fileVersion = null;
                            string version = null;

                            try
                            {
                                // The relative path is appended by plain concatenation, so it must
                                // begin with a separator. For example, "C:\web" + "\bin\x.dll".
                                string fullDllPath = iisPath + requiredDllRelativePath;

                                // A directory without the required DLL is skipped entirely and is
                                // not added to the result, not even as a non-engine entry.
                                if (!File.Exists(fullDllPath))
                                    continue;

                                version = FileVersionInfo.GetVersionInfo(fullDllPath).FileVersion;
                                fileVersion = version.Substring(0, version.LastIndexOf('.'));
                            }
                            catch (Exception)
                            {
                                //Checked item isn't a Scada Component
                            }

                            IPackage pkg = null;
                            if (!string.IsNullOrEmpty(fileVersion))
                            {
                                // The package version is trimmed the same way. The first package
                                // whose trimmed version equals the file's is taken, so duplicates
                                // resolve to the earlier one.
                                pkg = availablePackages.FirstOrDefault(packageElement =>
                                    packageElement.Version.Substring(0, packageElement.Version.LastIndexOf('.')).Equals
                                        (
                                            fileVersion));
                            }

                            // IsWebEngine is true only when a package matched. The raw full file
                            // version is still recorded even when nothing matches.
                            var FoundWebEngine = pkg != null;
                            var IsRootWebSite = curApp.Path == "/";

                            // The root application is named "root". Other applications use their
                            // path without leading slashes, for example "/App" gives "App".
                            var appName = IsRootWebSite ? "root" : curApp.Path.TrimStart('/');
                            IApplication app = new Application(curApp.Path, appName, iisPath, FoundWebEngine, version, pkg);

                            res.Add(app);

                            //Handle here virtual directories in Default Web Site (.../ScadaDeployTest)
                            if (IsRootWebSite)
                            {
                                // Each subfolder of the root physical directory is listed as its
                                // own entry, with no version and no package. A missing folder
                                // raises DirectoryNotFoundException, which is reported with the
                                // dedicated message.
                                foreach (var workspace in Directory.GetDirectories(iisPath))
                                {
                                    var workSpaceName = Path.GetFileName(workspace);
                                    app = new Application(workSpaceName, workSpaceName, workspace, false, null, null);
                                    res.Add(app);
                                }
                            }
                        }
                    }
                }

                return res;
            }
            catch (DirectoryNotFoundException ex)
            {
                //Perhaps a previous deployment is non-deterministic
                throw new IisEngineException("Scanning for the IIS deploy directories failed. A previous deployment may be faulty.", ex);
            }
            catch (Exception ex)
            {
                throw new IisEngineException("GetApplications() failed", ex);
            }
        }

        /// <summary>
        /// Checks the is i is installed.
        /// </summary>
        /// <returns></returns>
        public IisInstallCheckStates CheckIsIIsInstalled()
        {
            // This delegates to the injected check, so callers see exactly its three states.
            return installCheck.CheckIsIIsInstalled();
        }

        /// <summary>
        /// Determines whether [has cert linked] [the specified binding].
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="cert">The cert.</param>
        /// <returns></returns>
        private static bool HasCertLinked(Binding binding, X509Certificate2 cert)
        {
            // A binding with no certificate hash never matches. Otherwise the raw hash bytes must
            // be equal.
            return (binding.CertificateHash != null) && (binding.CertificateHash.SequenceEqual(cert.GetCertHash()));
        }

        /// <summary>
        /// Assigns a certificate to the service.
        /// This certificate will be used when user clicks on HTTPS binding.
        /// </summary>
        /// <param name="applicationName">Name of the application or the server name.</param>
        /// <param name="certificate">The certificate.</param>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException">
        /// SetDefaultWebSiteCertificate() failed, Certificate not found
        /// Or
        /// EnableHttpsBinding() failed</exception>
        public void EnableHttpsBinding(string applicationName, ICertificate certificate)
        {
            //Adds the binding in IIS and let us choose a certificate.
            //NOTE: modifying this value does not update the Default Web Site in IIS UI

            try
            {
                //The certificate must be present in the local machine MY store
                X509Store certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                // The store is opened read-only because certificates are only looked up here,
                // never modified.
                certStore.Open(OpenFlags.ReadOnly);
                X509Certificate2 cert = null;

                // When a thumbprint is supplied, it alone decides the match and the subject is
                // ignored, even if a subject-named certificate exists.
                bool useThumbDetection = !string.IsNullOrEmpty(certificate.Thumbprint);

                foreach (X509Certificate2 curCert in certStore.Certificates)
                {
                    if (useThumbDetection)
                    {
                        // The thumbprint comparison ignores case, so hex digits in upper or lower
                        // case both match.
                        if (string.Compare(curCert.Thumbprint, certificate.Thumbprint, StringComparison.OrdinalIgnoreCase) != 0)
                            continue;

                        cert = curCert;
                        break;
                    }
                    else if (string.Compare(curCert.Subject, certificate.GetSubjectName(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        cert = curCert;
                        break;
                    }
                }
                certStore.Close();

                if (cert == null)
                {
                    // This exception is thrown inside the try block, so callers receive it wrapped
                    // in an outer "EnableHttpsBinding() failed" exception.
                    throw new IisEngineException("SetDefaultWebSiteCertificate() failed, Certificate not found");
                }

                using (ServerManager manager = new ServerManager())
                {
                    // There must be such a website
                    var site = manager.Sites[DEFAULT_WEB_SITE_NAME];

                    // Check 
                    Binding binding = null;
                    // Only the first https binding is considered. Any further https bindings are
                    // left untouched.
                    foreach (Binding curBinding in site.Bindings)
                    {
                        if (string.Compare(curBinding.Protocol, HTTPS_LABEL, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            continue;
                        }

                        //https binding retrieved.
                        binding = curBinding;
                        break;
                    }

                    //Delete binding if wrong certificate
                    if (binding != null)
                    {
                        // A binding that already carries this certificate is kept as is, so
                        // calling this repeatedly with the same certificate changes nothing.
                        if (!HasCertLinked(binding, cert))
                        {
                            binding.Delete();
                            binding = null;
                            // The deletion is saved with the new binding in the single commit
                            // below, as a committed manager's configuration is read-only.
                        }
                    }

                    // No HTTPs binding, adding new binding
                    if (binding == null)
                    {
                        binding = site.Bindings.CreateElement();
                        binding.Protocol = HTTPS_LABEL;
                        // The new binding listens on all addresses at port 443 with no host name,
                        // and points to the local machine My store that the certificate came from.
                        binding.BindingInformation = "*:443:";
                        binding.CertificateStoreName = "My";
                        binding.CertificateHash = cert.GetCertHash();
                        site.Bindings.Add(binding);
                    }
                    // This commit runs even when the existing binding was kept, in which case it
                    // saves no changes.
                    manager.CommitChanges();
                }
            }
            catch (Exception ex)
            {
                throw new IisEngineException("EnableHttpsBinding() failed", ex);
            }
        }

        /// <summary>
        /// Enables support for SSL (HTTPS)
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="requireSsl">if set to <c>true</c> [require SSL].</param>
        public void SetRequireSsl(string applicationName, bool requireSsl)
        {
            //Equivalent to select/unselect Accept only
            using (ServerManager manager = new ServerManager())
            {
                var config = manager.GetApplicationHostConfiguration();
                // The setting is scoped to the application under the default site. For example,
                // application "App" gives location path "Default Web Site/App".
                var section = config.GetSection($"{CONFIG_SECURITY}access",
                    $"{DEFAULT_WEB_SITE_NAME}/{applicationName}");

                // "Ssl" makes HTTPS mandatory for the application, and "None" accepts plain HTTP
                // as well. Other sslFlags, such as client-certificate options, are overwritten.
                section["sslFlags"] = requireSsl ? "Ssl" : "None";

                manager.CommitChanges();
            }
        }

        /// <summary>
        /// Deletes the HTTPS binding.
        /// Warning this will also delete any http binding in the Default Web Site
        /// </summary>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException">DeleteHttpsBinding() failed</exception>
        public void DeleteHttpsBinding()
        {
            try
            {
                using (ServerManager manager = new ServerManager())
                {
                    // There must be such a website
                    var site = manager.Sites[DEFAULT_WEB_SITE_NAME];
                    // Only the first https binding is removed, and the loop stops straight after
                    // the commit, so the modified collection is never enumerated again.
                    foreach (var curBinding in site.Bindings)
                    {
                        if (string.Compare(curBinding.Protocol, HTTPS_LABEL, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            continue;
                        }

                        // Bindings with other protocols, including http, are skipped and stay in
                        // place.
                        site.Bindings.Remove(curBinding);
                        manager.CommitChanges();
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                throw new IisEngineException("DeleteHttpsBinding() failed", ex);
            }
        }

        /// <summary>
        /// Determines whether [is HTTPS binding valid].
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException">IsHttpsBindingValid() failed</exception>
        public bool IsHttpsBindingValid()
        {
            try
            {
                using (ServerManager manager = new ServerManager())
                {
                    // There must be such a website
                    var site = manager.Sites[DEFAULT_WEB_SITE_NAME];

                    // Checks if we have an HTTPS binding
                    foreach (var binding in site.Bindings)
                    {
                        // Each https binding is checked in turn. The method returns true if any of
                        // them carries a hash matching a certificate currently in the machine My
                        // store.
                        if (string.Compare(binding.Protocol, HTTPS_LABEL, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            continue;
                        }

                        // We have it, check if the installed certificate is still in the cert store
                        var certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                        certStore.Open(OpenFlags.ReadOnly);
                        // If the linked certificate was removed from the store, no entry matches
                        // and the result is false even though the binding still exists.
                        foreach (var cert in certStore.Certificates)
                        {
                            if (HasCertLinked(binding, cert))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new IisEngineException("IsHttpsBindingValid() failed", ex);
            }
            // This is also reached when the site has no https binding at all.
            return false;
        }

        /// <summary>
        /// Gets the name of the application pool from application name.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns></returns>
        public string GetAppPoolNameFromApplicationName(string applicationName)
        {
            ArgumentValidation.ValidateString("applicationName", applicationName);
            // The pool name is derived only from the application name. For example, "App" gives
            // "WebEngine_App". Every pool operation by application name relies on this one rule.
            return $"WebEngine_{applicationName}";
        }

        /// <summary>
        /// This checks for a pool with the derived name, compared without regard to case. It does
        /// not check whether the application actually uses that pool.
        /// </summary>
        public bool IsAppPoolExistingFromApplicationName(string applicationName)
        {
            ArgumentValidation.ValidateString("applicationName", applicationName);

            string appPoolName = GetAppPoolNameFromApplicationName(applicationName);
            using (ServerManager manager = new ServerManager())
            {
                ApplicationPool applicationPool =
                    manager.ApplicationPools.FirstOrDefault(
                        x => string.Compare(x.Name, appPoolName, StringComparison.InvariantCultureIgnoreCase) == 0);

                return (applicationPool != null);
            }
        }

        /// <summary>
        /// Stops the application pool from application name.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        public void StopAppPoolFromApplicationName(string applicationName)
        {
            ArgumentValidation.ValidateString("applicationName", applicationName);

            using (ServerManager manager = new ServerManager())
            {
                ApplicationPool applicationPool;
                // The pool is stopped only when the application is assigned to its derived pool.
                // An application using any other pool is left alone.
                if (TryGetAppPoolFromApplication(manager, applicationName, out applicationPool))
                {
                    StopAppPool(applicationPool, GetAppPoolNameFromApplicationName(applicationName));
                }
            }
        }

        /// <summary>
        /// Stops the application pool.
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException"></exception>
        public void StopAppPool(string applicationPoolName)
        {
            ArgumentValidation.ValidateString("applicationPoolName", applicationPoolName);

            using (ServerManager manager = new ServerManager())
            {
                ApplicationPool applicationPool;
                // A missing pool is not an error here; the call simply does nothing.
                if (TryGetAppPool(manager, applicationPoolName, out applicationPool))
                {
                    StopAppPool(applicationPool, applicationPoolName);
                }
            }
        }

        /// <summary>
        /// Stops the application pool.
        /// </summary>
        /// <param name="applicationPool">The application pool.</param>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException"></exception>
        private void StopAppPool(ApplicationPool applicationPool, string applicationPoolName)
        {
            //Is it running ?
            if (applicationPool.State == ObjectState.Started)
            {
                applicationPool.Stop();

                //add a wait till stop
                const int pollLimit = 5;

                // Stop returns before the pool has fully stopped, so its state is polled. With the
                // counter limit of 5 and 500 ms sleeps, the exception comes after 6 sleeps, about
                // 3 seconds.
                for (int i = 0; applicationPool.State != ObjectState.Stopped; i++)
                {
                    if (i > pollLimit)
                    {
                        throw new IisEngineException($"The stop of application pool '{applicationPoolName}' has failed.");
                    }

                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Removes the application pool. Stop it if necessarry
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        public void RemoveAppPoolFromApplicationName(string applicationName)
        {
            ArgumentValidation.ValidateString("applicationName", applicationName);
            // The derived pool is removed whether or not the application still references it.
            RemoveAppPool(GetAppPoolNameFromApplicationName(applicationName));
        }

        /// <summary>
        /// Removes the application pool. Stop it if necessarry
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException"></exception>
        public void RemoveAppPool(string applicationPoolName)
        {
            ArgumentValidation.ValidateString("applicationPoolName", applicationPoolName);

            using (ServerManager manager = new ServerManager())
            {
                ApplicationPool applicationPool;
                if (TryGetAppPool(manager, applicationPoolName, out applicationPool))
                {
                    // The pool is removed without stopping it first, despite the summary, and a
                    // missing pool is ignored.
                    manager.ApplicationPools.Remove(applicationPool);
                    manager.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Creates (or reuse if existing) application pool from specified application.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="runtimeVersion">The runtime version.</param>
        /// <param name="useIntegratedPipelining">if set to <c>true</c> [use integrated pipelining].</param>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException"></exception>
        public void CreateOrReuseAppPoolFromApplicationName(string applicationName,
            ApplicationPoolRuntimeVersion runtimeVersion,
            bool useIntegratedPipelining)
        {
            ArgumentValidation.ValidateString("applicationName", applicationName);
            ArgumentValidation.Validate("runtimeVersion", runtimeVersion);

            // The derived pool name is used, so later calls by application name find the same
            // pool.
            CreateOrReuseAppPool(GetAppPoolNameFromApplicationName(applicationName), applicationName,
                runtimeVersion, useIntegratedPipelining);
        }

        /// <summary>
        /// Creates (or reuse if existing) an application pool.
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="runtimeVersion">The runtime version.</param>
        /// <param name="useIntegratedPipelining">if set to <c>true</c> [use integrated pipelining].</param>
        public void CreateOrReuseAppPool(string applicationPoolName, string applicationName,
            ApplicationPoolRuntimeVersion runtimeVersion,
            bool useIntegratedPipelining)
        {
            ArgumentValidation.ValidateString("applicationPoolName", applicationPoolName);
            ArgumentValidation.ValidateString("applicationName", applicationName);
            ArgumentValidation.Validate("runtimeVersion", runtimeVersion);

            using (ServerManager manager = new ServerManager())
            {
                // An existing pool is matched without regard to case and is reused, but its
                // runtime version and pipeline mode are overwritten with the given values.
                var applicationPool = manager.ApplicationPools.FirstOrDefault(
                    x => string.Compare(x.Name, applicationPoolName, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (applicationPool == null)
                {
                    applicationPool = manager.ApplicationPools.Add(applicationPoolName);
                }

                applicationPool.ManagedRuntimeVersion = runtimeVersion.Version;
                applicationPool.ManagedPipelineMode = useIntegratedPipelining
                    ? ManagedPipelineMode.Integrated
                    : ManagedPipelineMode.Classic;

                // The application must already exist under the default site at "/" plus its name.
                // Root "/" cannot be targeted this way.
                var application = manager.Sites[DEFAULT_WEB_SITE_NAME].Applications.FirstOrDefault(
                    x => string.Compare(x.Path, "/" + applicationName, StringComparison.InvariantCultureIgnoreCase) == 0);

                if (application == null)
                {
                    // Throwing here skips CommitChanges, so a newly added or modified pool is not
                    // saved either.
                    throw new IisEngineException($"Application '{applicationName}' not found.");
                }

                // The assignment and the pool settings are saved together in the single commit
                // below.
                application.ApplicationPoolName = applicationPoolName;

                manager.CommitChanges();
            }
        }

        /// <summary>
        /// Try to get application pool from application.
        /// </summary>
        /// <param name="serverManager">The server manager.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="applicationPool">The application pool.</param>
        /// <returns></returns>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException"></exception>
        private bool TryGetAppPoolFromApplication(ServerManager serverManager,
            string applicationName,
            out ApplicationPool applicationPool)
        {
            string appPoolName = GetAppPoolNameFromApplicationName(applicationName);
            var application =
                serverManager.Sites[DEFAULT_WEB_SITE_NAME].Applications.FirstOrDefault(
                    x => string.Compare(x.Path, "/" + applicationName, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (application == null)
            {
                // A missing application is an error here, unlike a missing pool, which only
                // returns false.
                throw new IisEngineException($"Application '{applicationName}' not found.");
            }


            // The application's assigned pool must equal the derived name, compared without regard
            // to case. A shared or custom pool yields false, so it is never stopped through this
            // path.
            if (string.Compare(application.ApplicationPoolName, appPoolName,
                    StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return TryGetAppPool(serverManager, appPoolName, out applicationPool);
            }

            //Not an application pool
            applicationPool = null;
            return false;
        }

        /// <summary>
        /// Try to get application pool.
        /// </summary>
        /// <param name="serverManager">The server manager.</param>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <param name="applicationPool">The application pool.</param>
        /// <returns></returns>
        private static bool TryGetAppPool(ServerManager serverManager,
            string applicationPoolName, out ApplicationPool applicationPool)
        {
            // The first pool whose name matches without regard to case is returned. Names
            // differing only by case are treated as the same pool.
            applicationPool = serverManager.ApplicationPools.FirstOrDefault(
                x => string.Compare(x.Name, applicationPoolName, StringComparison.InvariantCultureIgnoreCase) == 0);

            return (applicationPool != null);
        }

        /// <summary>
        /// Restarts the application pool from application.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException">
        /// </exception>
        public void RestartAppPoolFromApplicationName(string applicationName)
        {
            ArgumentValidation.ValidateString("applicationName", applicationName);
            // The pool is found by its derived name even if the application is no longer assigned
            // to it.
            RestartAppPool(GetAppPoolNameFromApplicationName(applicationName));
        }

        /// <summary>
        /// Restarts the application pool.
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <exception cref="Scada.Common.Deployment.Models.IisEngineException"></exception>
        public void RestartAppPool(string applicationPoolName)
        {
            ArgumentValidation.ValidateString("applicationPoolName", applicationPoolName);

            using (ServerManager manager = new ServerManager())
            {
                var applicationPool = manager.ApplicationPools.FirstOrDefault(
                    x => string.Compare(x.Name, applicationPoolName, StringComparison.InvariantCultureIgnoreCase) == 0);

                if (applicationPool == null)
                {
                    throw new IisEngineException($"Application pool '{applicationPoolName}' not found.");
                }

                // Only Start is issued, with no Stop first and no CommitChanges, because runtime
                // state changes need no configuration save.
                applicationPool.Start();
            }
        }

        /// <summary>
        /// Sets the authentication mode on specified applicartion name.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="mode">The mode.</param>
        public void SetAuthenticationMode(string applicationName, IisAuthenticationMode mode)
        {
            using (ServerManager manager = new ServerManager())
            {
                var config = manager.GetApplicationHostConfiguration();
                // The location path is the default site plus the application name. An empty name
                // would address the site root.
                string path = $"{DEFAULT_WEB_SITE_NAME}/{applicationName}";

                ConfigurationSection anonymousSection = config.GetSection($"{CONFIG_AUTHENTICATION}anonymousAuthentication", path);
                // Anonymous and Windows authentication are set as a pair, so at most one of them
                // ends up enabled. Any other mode disables both.
                anonymousSection["enabled"] = IisAuthenticationMode.Anonymous == mode;

                ConfigurationSection windowsAuthenticationSection = config.GetSection($"{CONFIG_AUTHENTICATION}windowsAuthentication", path);
                windowsAuthenticationSection["enabled"] = IisAuthenticationMode.Windows == mode;

                // Both authentication sections are saved together, so the application is never
                // left with only one of them changed.
                manager.CommitChanges();
            }
        }
    }

    /// <summary>
    /// Exceptions from IisEngine
    /// </summary>
    /// <seealso cref="System.Exception" />
    [Serializable]
    public class IisEngineException
        : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IisEngineException"/> class.
        /// </summary>
        public IisEngineException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IisEngineException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public IisEngineException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IisEngineException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner.</param>
        public IisEngineException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IisEngineException"/> class.
        /// </summary>
        /// <param name="info">
        /// The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">
        /// The class name is null or <see cref="P:System.Exception.HResult"/> is zero (0).
        /// </exception>
        protected IisEngineException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
        {
        }
    }
}
