/*
 * Counts reported by one deployment action: objects added, updated and deleted, errors, warnings,
 * parameter changes and a total.
 */
namespace Scada.Common.Deployment.Contracts.Models
{
    public interface IDeploymentResult
    {
        int ObjectsAdded { get; }
        int ObjectsUpdated { get; }
        int ObjectsDeleted { get; }
        int Errors { get; }
        int Warnings { get; }
        int ParameterChanges { get; }
        int TotalChanges { get; }
    }
}
