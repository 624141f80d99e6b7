/*
 * Contract for the IIS administration that deployment needs: listing applications against the
 * available packages, managing the HTTPS binding and the SSL requirement, checking that IIS is
 * installed, and setting an application's authentication mode. Most application pool operations
 * come in two forms, addressed either by pool name or by application name.
 */
namespace Scada.Common.Deployment.Contracts.Models
{
    using System.Collections.Generic;
    using Enums.Models;

    public interface IIisEngine
    {
        IEnumerable<IApplication> GetApplications(IEnumerable<IPackage> availablePackages, string requiredDllRelativePath);
        
        bool IsHttpsBindingValid();

        void EnableHttpsBinding(string applicationName, ICertificate certificate);

        void DeleteHttpsBinding();

        void SetRequireSsl(string applicationName, bool requireSsl);

        string GetAppPoolNameFromApplicationName(string applicationName);

        bool IsAppPoolExistingFromApplicationName(string applicationName);

        void StopAppPoolFromApplicationName(string applicationName);

        void StopAppPool(string applicationPoolName);

        void RemoveAppPoolFromApplicationName(string applicationName);

        void RemoveAppPool(string applicationPoolName);

        void CreateOrReuseAppPoolFromApplicationName(string applicationName, ApplicationPoolRuntimeVersion runtimeVersion, bool useIntegratedPipelining);

        /// <summary>
        /// Unlike the other pool-name overloads, this one also takes the application name alongside
        /// the pool name.
        /// </summary>
        void CreateOrReuseAppPool(string applicationPoolName, string applicationName, ApplicationPoolRuntimeVersion runtimeVersion, bool useIntegratedPipelining);

        void RestartAppPoolFromApplicationName(string applicationName);

        void RestartAppPool(string applicationPoolName);

        IisInstallCheckStates CheckIsIIsInstalled();

        void SetAuthenticationMode(string applicationName, IisAuthenticationMode mode);
    }
}
