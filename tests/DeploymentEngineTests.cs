/*
 * Runs the deployment engine from the composed container against each test's own IIS configuration
 * and www root, covering dry runs, real deploys, updates and removals. Each test builds a zip with
 * MakePackage and calls Deploy, ChangeDeployment or RemoveDeployment. It then checks the returned
 * counts and the files and configuration left on disk. A true last argument asks for a dry run,
 * which is expected to report counts without touching disk.
 */
namespace Scada.Common.Deployment.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Scada.Common.Deployment.Contracts.Models;
    using Scada.Common.Deployment.Models;
    using Xunit;

    public class DeploymentEngineTests : Host
    {
        private readonly IDeploymentEngine engine;

        /// <summary>
        /// Greeting is one of the two parameters MakePackage declares, so the engine accepts it,
        /// while an undeclared name is refused.
        /// </summary>
        private readonly IPackageParameter[] greeting = { new PackageParameter("Greeting", "bonjour") };

        public DeploymentEngineTests()
        {
            this.engine = this.Container.GetExportedValue<IDeploymentEngine>();
        }

        /// <summary>
        /// Folder under the site root where the Shop application's files are expected to land.
        /// </summary>
        private string Shop
        {
            get { return Path.Combine(this.Root, "Shop"); }
        }

        [Fact]
        public void DeployDryRunChangesNothingThenDeploysForReal()
        {
            string package = this.MakePackage("shop.zip", "index.html", "<p>shop</p>", "bin/Shop.dll", "dll");

            IDeploymentResult dryRun = this.engine.Deploy(package, "Shop", this.greeting, true);
            // Expected counts are two files added, one parameter change for the supplied Greeting,
            // and a total of 3, the sum 2 + 0 + 0 + 1.
            Assert.Equal(new[] { 2, 0, 0, 1, 3 }, new[] { dryRun.ObjectsAdded, dryRun.ObjectsUpdated, dryRun.ObjectsDeleted, dryRun.ParameterChanges, dryRun.TotalChanges });
            Assert.False(Directory.Exists(this.Shop));

            IDeploymentResult result = this.engine.Deploy(package, "Shop", this.greeting, false);
            Assert.Equal(2, result.ObjectsAdded);
            Assert.Equal("<p>shop</p>", File.ReadAllText(Path.Combine(this.Shop, "index.html")));
            Assert.Equal("dll", File.ReadAllText(Path.Combine(this.Shop, "bin", "Shop.dll")));
            // Config reloads the file from disk, so this sees the /Shop application that the real
            // deploy wrote.
            Assert.Contains(this.Config.Descendants("application"), a => (string)a.Attribute("path") == "/Shop");
        }

        [Fact]
        public void DeployRefusesUndeclaredParameterMissingPackageEmptyNameAndMissingSite()
        {
            string package = this.MakePackage("shop.zip", "index.html", "x");

            var undeclared = Assert.Throws<DeploymentEngineException>(() => this.engine.Deploy(package, "Shop", new[] { new PackageParameter("Colour", "red") }, false));
            Assert.Contains("'Colour'", undeclared.Message);
            var missing = Assert.Throws<DeploymentEngineException>(() => this.engine.Deploy(package + ".gone", "Shop", this.greeting, false));
            Assert.Contains("package file is missing", missing.Message);
            // A whitespace-only name is rejected as an argument error naming applicationName, not
            // as a DeploymentEngineException.
            Assert.Equal("applicationName", Assert.Throws<ArgumentException>(() => this.engine.Deploy(package, " ", this.greeting, false)).ParamName);

            // Renaming the only site removes Default Web Site, the site in the package's
            // application name default; Config is a copy loaded from disk, so the change has to be
            // saved for the engine to see it.
            var config = this.Config;
            config.Descendants("site").Single().SetAttributeValue("name", "Other");
            config.Document.Save(this.ConfigPath);
            var noSite = Assert.Throws<DeploymentEngineException>(() => this.engine.Deploy(package, "Shop", this.greeting, false));
            Assert.Equal("The defined web application does not exist.", noSite.Message);
        }

        [Fact]
        public void ChangeDeploymentUpdatesChangedFiles()
        {
            this.engine.Deploy(this.MakePackage("v1.zip", "index.html", "v1", "about.html", "same"), "Shop", this.greeting, false);

            // about.html keeps its content, so only the changed index.html counts as updated.
            IDeploymentResult result = this.engine.ChangeDeployment(this.MakePackage("v2.zip", "index.html", "version 2", "about.html", "same"), "Shop", this.greeting, false);

            Assert.Equal(new[] { 0, 1, 0 }, new[] { result.ObjectsAdded, result.ObjectsUpdated, result.ObjectsDeleted });
            Assert.Equal("version 2", File.ReadAllText(Path.Combine(this.Shop, "index.html")));
        }

        [Fact]
        public void RemoveDeploymentDeletesWhatThePackageLacks()
        {
            string package = this.MakePackage("shop.zip", "index.html", "x");
            this.engine.Deploy(package, "Shop", this.greeting, false);
            string extra = Path.Combine(this.Shop, "old.html");
            // A file the package does not contain, which removal is expected to target.
            File.WriteAllText(extra, "old");

            // The dry run reports the one deletion but leaves the file in place.
            Assert.Equal(1, this.engine.RemoveDeployment(package, "Shop", true).ObjectsDeleted);
            Assert.True(File.Exists(extra));

            IDeploymentResult result = this.engine.RemoveDeployment(package, "Shop", false);
            Assert.Equal(1, result.ObjectsDeleted);
            Assert.False(File.Exists(extra));
            // Files that the package contains survive the removal.
            Assert.True(File.Exists(Path.Combine(this.Shop, "index.html")));
        }
    }
}
