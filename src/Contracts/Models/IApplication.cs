/*
 * Read-only view of a web application: its names, web-engine flag and version, path, and
 * associated package.
 */
namespace Scada.Common.Deployment.Contracts.Models
{
    public interface IApplication
    {
        string Name { get; }
        string DisplayName { get; }
        bool IsWebEngine { get; }
        string WebEngineVersion { get; }
        string Path { get; }
        IPackage Package { get; }
    }
}
