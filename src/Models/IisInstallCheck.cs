using System.ComponentModel.Composition;
using Scada.Common.Contracts.Services;
using Scada.Common.Deployment.Contracts.Models;
using Scada.Common.Deployment.Enums.Models;
using Scada.Common.Enums.Services;

namespace Scada.Common.Deployment.Models
{
    /// <summary>
    /// Checks whether IIS is installed.
    /// </summary>
    /// <seealso cref="Scada.Common.Deployment.Contracts.Models.IIisInstallCheck" />
    [Export(typeof(IIisInstallCheck))]
    internal class IisInstallCheck
        : IIisInstallCheck
    {

        /// <summary>
        /// The environment service
        /// </summary>
        private IEnvironmentService environmentService;

        /// <summary>
        /// The registry service
        /// </summary>
        private IRegistryService registryService;

        /// <summary>
        /// The file system service
        /// </summary>
        private IFileSystemService fileSystemService;

        /// <summary>
        /// Initializes a new instance of the <see cref="IisInstallCheck" /> class.
        /// </summary>
        /// <param name="envSrv">The env SRV.</param>
        /// <param name="regSrv">The reg SRV.</param>
        /// <param name="fileSysSrv">The file system service.</param>
        [ImportingConstructor]
        public IisInstallCheck(IEnvironmentService envSrv, IRegistryService regSrv, IFileSystemService fileSysSrv)
        {
            // Services are injected by MEF through the importing constructor, so the check reads
            // the registry and file system only through them and can run against substitutes.
            environmentService = envSrv;
            registryService = regSrv;
            fileSystemService = fileSysSrv;
        }

        /// <summary>
        /// Checks the is i is installed.
        /// </summary>
        /// <returns></returns>
        public IisInstallCheckStates CheckIsIIsInstalled()
        {
            // Every path that does not reach Found falls through to NotFound, including a missing
            // service key, a missing Parameters subkey or an empty description.
            IRegistryServiceKey regKeyIis;
            if (registryService.TryOpenSubKey(RegistryRootKey.HKEY_LOCAL_MACHINE,
                "System\\CurrentControlSet\\Services\\W3SVC",
                false,
                out regKeyIis))
            {
                using (regKeyIis)
                {
                    //Version verification
                    IRegistryServiceKey regKeyParam;
                    if (regKeyIis.TryOpenSubKey("Parameters",
                        out regKeyParam))
                    {
                        using (regKeyParam)
                        {
                            // A missing MajorVersion value defaults to -1, so it reports
                            // WrongVersion rather than NotFound. The cast assumes the stored value
                            // is an integer.
                            var curVersion = (int) regKeyParam.GetValue("MajorVersion", -1);
                            // Versions 1 to 6 also count as WrongVersion; only 7 and above go on
                            // to the file check.
                            if (curVersion < 7) // Wrong IIS version
                            {
                                return IisInstallCheckStates.WrongVersion;
                            }
                        }

                        // Check that the file referenced by the service description exists
                        var path = (string) regKeyIis.GetValue("Description", "");
                        if (path.Length > 0)
                        {
                            string expandedPath = environmentService.ExpandEnvironmentVariables(path);

                            if (expandedPath.Length > 0 )
                            {
                                // Only the part before the first comma is kept. For example,
                                // "X:\a.dll,-123" gives "X:\a.dll".
                                string seekedFile = expandedPath.Split(',')[0];
                                // The first character of that part is dropped before the existence
                                // test, so the stored text is expected to carry one leading
                                // character before the path.
                                if (seekedFile.Length > 0 && fileSystemService.FileExists(seekedFile.Substring(1)))
                                {
                                    return IisInstallCheckStates.Found;                                
                                }
                            }
                        }
                    }
                }
            }

            return IisInstallCheckStates.NotFound;            
        }
    }
}
