using Scada.Common.Deployment.Contracts.Models;
using Microsoft.Web.Deployment;

namespace Scada.Common.Deployment.Models
{
    /// <summary>
    /// Encapsulates the result of a deployment.
    /// <seealso cref="Scada.Common.Deployment.Contracts.Models.IDeploymentResult" />
    /// </summary>
    internal class DeploymentResult : IDeploymentResult
    {
        /// <summary>
        /// The deployment change summary instance encapsulated by this
        /// object.
        /// </summary>
        private readonly DeploymentChangeSummary _summary;

        /// <summary>
        /// Create a new instance of the
        /// <see cref="DeploymentResult" /> class,
        /// encapsulating the specified deployment change summary.
        /// </summary>
        /// <param name="summary">
        /// The <see cref="Microsoft.Web.Deployment.DeploymentChangeSummary" />
        /// instance to encapsulate.
        /// </param>
        internal DeploymentResult(DeploymentChangeSummary summary)
        {
            // The summary is kept by reference and never checked. A null summary only fails later,
            // when a count is first read.
            _summary = summary;
        }

        /// <summary>
        /// Number of objects that were added.
        /// </summary>
        public int ObjectsAdded
        {
            // Each count is read from the summary at the moment of access, not copied at
            // construction, so these values always mirror the wrapped summary.
            get { return _summary.ObjectsAdded; }
        }

        /// <summary>
        /// Number of objects that were updated.
        /// </summary>
        public int ObjectsUpdated
        {
            get { return _summary.ObjectsUpdated; }
        }

        /// <summary>
        /// Number of objects that were deleted.
        /// </summary>
        public int ObjectsDeleted
        {
            get { return _summary.ObjectsDeleted; }
        }

        /// <summary>
        /// Number of errors.
        /// </summary>
        public int Errors
        {
            get { return _summary.Errors; }
        }

        /// <summary>
        /// Number of warnings.
        /// </summary>
        public int Warnings
        {
            get { return _summary.Warnings; }
        }

        /// <summary>
        /// Number of parameter changes.
        /// </summary>
        public int ParameterChanges
        {
            get { return _summary.ParameterChanges; }
        }

        /// <summary>
        /// Total number of changes (sum of <see cref="ObjectsAdded" />,
        /// <see cref="ObjectsUpdated" />, etc...).
        /// </summary>
        public int TotalChanges
        {
            // The total comes straight from the summary, not as a sum of the counts shown here. It
            // may therefore differ from adding them up by hand.
            get { return _summary.TotalChanges; }
        }
    }
}
