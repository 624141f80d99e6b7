/*
 * A name and value pair to be assigned to a package parameter before deployment.
 */
namespace Scada.Common.Deployment.Contracts.Models
{
    public interface IPackageParameter
    {
        string Name { get; }
        string Value { get; }
    }
}
