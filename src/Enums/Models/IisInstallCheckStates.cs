/*
 * Outcomes of an IIS install check: found, wrong version, or not found.
 */
namespace Scada.Common.Deployment.Enums.Models
{
    public enum IisInstallCheckStates
    {
        Found,
        WrongVersion,
        NotFound,
    }
}
