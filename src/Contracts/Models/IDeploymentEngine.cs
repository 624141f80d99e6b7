/*
 * Contract for checking that MSDeploy is installed and for deploying, changing or removing an
 * application from a package path. Each action can run as a simulation only, and each returns its
 * change counts.
 */
namespace Scada.Common.Deployment.Contracts.Models
{
    using System.Collections.Generic;

    public interface IDeploymentEngine
    {
        bool IsMsDeployInstalled();

        IDeploymentResult Deploy(string path, string applicationName, IEnumerable<IPackageParameter> parameters, bool simulateOnly);

        IDeploymentResult ChangeDeployment(string path, string applicationName, IEnumerable<IPackageParameter> parameters, bool simulateOnly);

        IDeploymentResult RemoveDeployment(string path, string applicationName, bool simulateOnly);
    }
}
