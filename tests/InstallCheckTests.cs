/*
 * Checks that IIS and MSDeploy detection follow registry values written during each test, with
 * every step adding one value and asserting the new result.
 */
namespace Scada.Common.Deployment.Tests
{
    using System.IO;
    using Scada.Common.Deployment.Contracts.Models;
    using Scada.Common.Deployment.Enums.Models;
    using Xunit;

    public class InstallCheckTests : Host
    {
        [Fact]
        public void CheckIsIIsInstalledReadsVersionAndDescriptionFile()
        {
            var check = this.Container.GetExportedValue<IIisInstallCheck>();
            Assert.Equal(IisInstallCheckStates.NotFound, check.CheckIsIIsInstalled());

            SetRegistryValue(IisKey + "\\Parameters", "MajorVersion", 6);
            Assert.Equal(IisInstallCheckStates.WrongVersion, check.CheckIsIIsInstalled());

            SetRegistryValue(IisKey + "\\Parameters", "MajorVersion", 10);
            string file = Path.Combine(this.Folder, "iisres.dll");
            // The path uses the test folder variable and a trailing comma part; the file does not
            // exist yet, so the result is still NotFound despite version 10.
            SetRegistryValue(IisKey, "Description", "@%DEPLOY_TEST_DIR%/iisres.dll,-30003");
            Assert.Equal(IisInstallCheckStates.NotFound, check.CheckIsIIsInstalled());

            File.WriteAllText(file, string.Empty);
            Assert.Equal(IisInstallCheckStates.Found, check.CheckIsIIsInstalled());
            // The IIS engine reports the same result as the dedicated install check.
            Assert.Equal(IisInstallCheckStates.Found, this.Container.GetExportedValue<IIisEngine>().CheckIsIIsInstalled());
        }

        [Fact]
        public void IsMsDeployInstalledNeedsAnExistingInstallPath()
        {
            var engine = this.Container.GetExportedValue<IDeploymentEngine>();
            Assert.False(engine.IsMsDeployInstalled());

            SetRegistryValue(MsDeployKey, "InstallPath", Path.Combine(this.Folder, "missing"));
            // An InstallPath naming a missing folder is not enough; the folder has to exist.
            Assert.False(engine.IsMsDeployInstalled());

            SetRegistryValue(MsDeployKey, "InstallPath", this.Folder);
            Assert.True(engine.IsMsDeployInstalled());
        }
    }
}
