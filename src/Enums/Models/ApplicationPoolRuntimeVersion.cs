/*
 * Closed set of application pool runtime versions, written as a class rather than an enum. Its
 * private constructor means only the three static instances below can be created. Each instance
 * carries its version string, such as "v4.0".
 */
namespace Scada.Common.Deployment.Enums.Models
{
    public class ApplicationPoolRuntimeVersion {
        public string Version { get; private set; }

        private ApplicationPoolRuntimeVersion(string version) {
            Version = version;
        }

        public static readonly ApplicationPoolRuntimeVersion VERSION_1 = new ApplicationPoolRuntimeVersion("v1.1");
        public static readonly ApplicationPoolRuntimeVersion VERSION_2 = new ApplicationPoolRuntimeVersion("v2.0");
        public static readonly ApplicationPoolRuntimeVersion VERSION_4 = new ApplicationPoolRuntimeVersion("v4.0");
    }
}
