/*
 * Read-only view of a certificate's subject and thumbprint, plus a subject-name getter.
 */
namespace Scada.Common.Deployment.Contracts.Models
{
    public interface ICertificate
    {
        string Subject { get; }
        string Thumbprint { get; }

        string GetSubjectName();
    }
}
