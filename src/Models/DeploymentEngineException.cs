namespace Scada.Common.Deployment.Models
{
    using System;

    /// <summary>
    /// Exceptions from the deployment engine
    /// </summary>
    /// <seealso cref="System.Exception" />
    [Serializable]
    public class DeploymentEngineException
        : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentEngineException"/> class.
        /// </summary>
        public DeploymentEngineException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentEngineException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DeploymentEngineException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentEngineException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner.</param>
        public DeploymentEngineException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentEngineException"/> class.
        /// </summary>
        /// <param name="info">The serialized object data about the exception being thrown.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected DeploymentEngineException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
        {
        }
    }
}
