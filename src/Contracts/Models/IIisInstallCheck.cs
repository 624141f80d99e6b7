/*
 * Contract for reporting whether IIS is installed, as one of three states.
 */
namespace Scada.Common.Deployment.Contracts.Models
{
    using Enums.Models;

    public interface IIisInstallCheck
    {
        IisInstallCheckStates CheckIsIIsInstalled();
    }
}
