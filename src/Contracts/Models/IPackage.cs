/*
 * Read-only description of a deployment package: its name, path and version string.
 */
namespace Scada.Common.Deployment.Contracts.Models
{
    public interface IPackage
    {
        string PackageName { get; }
        string Path { get; }
        string Version { get; }
    }
}
