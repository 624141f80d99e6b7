/*
 * Names of shared NLog loggers; DeploymentEngine writes its progress through PROGRESS_LOGGER.
 */
namespace Scada.Common.Deployment.Logging
{
    public static class LoggerNames
    {
        public const string PROGRESS_LOGGER = "ProgressLogger";
        public const string VALIDATION_LOGGER = "ValidationLogger";
    }
}
