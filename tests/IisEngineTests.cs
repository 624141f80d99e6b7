/*
 * Exercises the IIS engine against each test's configuration file: listing applications and
 * workspaces, managing the https binding, writing per-application location sections and running an
 * application's pool through its lifecycle. Results are read back from applicationHost.config
 * through Config, or through a new ServerManager for pool state. Some tests deploy the Shop
 * package first, because pool operations need the /Shop application to exist.
 */
namespace Scada.Common.Deployment.Tests
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Linq;
    using Microsoft.Web.Administration;
    using Scada.Common.Deployment.Contracts.Models;
    using Scada.Common.Deployment.Enums.Models;
    using Scada.Common.Deployment.Models;
    using Xunit;

    public class IisEngineTests : Host
    {
        private readonly IIisEngine engine;

        public IisEngineTests()
        {
            this.engine = this.Container.GetExportedValue<IIisEngine>();
        }

        /// <summary>
        /// Returns the one section element under the location for Default Web Site/Shop; Single
        /// throws when the location or section is missing or repeated.
        /// </summary>
        private XElement Location(string section)
        {
            return this.Config.Elements("location").Single(l => (string)l.Attribute("path") == "Default Web Site/Shop").Descendants(section).Single();
        }

        private void DeployShop()
        {
            // Deploys a one-file package as /Shop with no parameter overrides, giving the listing
            // and pool tests an application to work on.
            this.Container.GetExportedValue<IDeploymentEngine>().Deploy(this.MakePackage("shop.zip", "index.html", "x"), "Shop", new IPackageParameter[0], false);
        }

        [Fact]
        public void GetApplicationsMatchesDllVersionWithPackageAndListsRootWorkspaces()
        {
            // Version 10 plus a Description naming an existing file are the values under which the
            // install check reports Found.
            SetRegistryValue(IisKey + "\\Parameters", "MajorVersion", 10);
            SetRegistryValue(IisKey, "Description", "@" + this.ConfigPath);
            this.DeployShop();
            string dll = typeof(ServerManager).Assembly.Location;
            // The relative path passed to GetApplications starts with a separator so it can be
            // appended to each application folder.
            string relative = Path.DirectorySeparatorChar + Path.GetFileName(dll);
            File.Copy(dll, this.Root + relative);
            File.Copy(dll, Path.Combine(this.Root, "Shop") + relative);
            string version = FileVersionInfo.GetVersionInfo(dll).FileVersion;
            var match = new Package("Shop", this.Folder, version.Substring(0, version.LastIndexOf('.')) + ".99");

            var applications = this.engine.GetApplications(new[] { new Package("Other", this.Folder, "0.0.1.2"), match }, relative).ToList();

            // Three entries are expected: the site root, the /Shop web application, and the
            // www/Shop folder listed as a workspace.
            Assert.Equal(new[] { "root", "Shop", "Shop" }, applications.Select(a => a.DisplayName));
            IApplication shop = applications.Single(a => a.Name == "/Shop");
            Assert.Equal(new object[] { "/Shop", true, version, match }, new object[] { shop.Name, shop.IsWebEngine, shop.WebEngineVersion, shop.Package });
            IApplication workspace = applications.Single(a => a.Name == "Shop");
            Assert.Equal(new object[] { Path.Combine(this.Root, "Shop"), false, null }, new object[] { workspace.Path, workspace.IsWebEngine, workspace.Package });
        }

        [Fact]
        public void HttpsBindingIsEnabledByThumbprintOrSubjectCheckedAndDeleted()
        {
            // Loaded from Data/test.cer relative to the working directory and added to the
            // machine's personal store so the engine can find it; the finally block removes it
            // again.
            var cert = new X509Certificate2(Path.Combine("Data", "test.cer"));
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            // An https binding that carries another certificate, to be replaced.
            XElement config = this.Config;
            // Hash 00 names no certificate in the store, so the binding starts out invalid.
            config.Descendants("bindings").Single().Add(new XElement("binding", new XAttribute("protocol", "https"), new XAttribute("certificateHash", "00")));
            config.Document.Save(this.ConfigPath);
            try
            {
                Assert.False(this.engine.IsHttpsBindingValid());
                // A subject that matches no certificate in the store is refused.
                Assert.Throws<IisEngineException>(() => this.engine.EnableHttpsBinding("Shop", new Certificate("CN=nobody")));

                // Lookup by a lowercase thumbprint is expected to succeed even though the subject
                // matches nothing.
                this.engine.EnableHttpsBinding("Shop", new Certificate("ignored", cert.Thumbprint.ToLowerInvariant()));
                this.engine.EnableHttpsBinding("Shop", new Certificate(cert.Subject));
                var https = this.Config.Descendants("binding").Where(b => (string)b.Attribute("protocol") == "https").ToList();
                // Single checks that the two enable calls left exactly one https binding, on port
                // 443 in store My, with the thumbprint in the upper-case form that
                // X509Certificate2 reports.
                Assert.Equal(new[] { "*:443:", "My", cert.Thumbprint }, new[] { "bindingInformation", "certificateStoreName", "certificateHash" }.Select(a => (string)https.Single().Attribute(a)));
                Assert.True(this.engine.IsHttpsBindingValid());

                this.engine.DeleteHttpsBinding();
                Assert.Equal(new[] { "http" }, this.Config.Descendants("binding").Select(b => (string)b.Attribute("protocol")));
                Assert.False(this.engine.IsHttpsBindingValid());
            }
            finally
            {
                store.Remove(cert);
                store.Close();
            }
        }

        [Fact]
        public void SetRequireSslAndAuthenticationModeWriteTheApplicationsLocation()
        {
            this.engine.SetRequireSsl("Shop", true);
            Assert.Equal("Ssl", (string)this.Location("access").Attribute("sslFlags"));
            this.engine.SetRequireSsl("Shop", false);
            Assert.Equal("None", (string)this.Location("access").Attribute("sslFlags"));

            // Windows mode is expected to turn anonymous authentication off and Windows
            // authentication on.
            this.engine.SetAuthenticationMode("Shop", IisAuthenticationMode.Windows);
            Assert.Equal("false", (string)this.Location("anonymousAuthentication").Attribute("enabled"));
            Assert.Equal("true", (string)this.Location("windowsAuthentication").Attribute("enabled"));
        }

        [Fact]
        public void AppPoolIsCreatedStoppedRestartedAndRemovedByApplicationName()
        {
            // Before any deploy there is no /Shop application, so creating its pool throws.
            Assert.Throws<IisEngineException>(() => this.engine.CreateOrReuseAppPoolFromApplicationName("Shop", ApplicationPoolRuntimeVersion.VERSION_4, true));
            Assert.False(this.engine.IsAppPoolExistingFromApplicationName("Shop"));

            this.DeployShop();
            // VERSION_2 with false is expected to give a v2.0 runtime in Classic pipeline mode, in
            // a pool named WebEngine_ plus the application name, with /Shop assigned to that pool.
            this.engine.CreateOrReuseAppPoolFromApplicationName("Shop", ApplicationPoolRuntimeVersion.VERSION_2, false);
            XElement pool = this.Config.Descendants("add").Single(p => (string)p.Attribute("name") == "WebEngine_Shop");
            Assert.Equal(new[] { "v2.0", "Classic" }, new[] { (string)pool.Attribute("managedRuntimeVersion"), (string)pool.Attribute("managedPipelineMode") });
            Assert.Equal("WebEngine_Shop", (string)this.Config.Descendants("application").Single(a => (string)a.Attribute("path") == "/Shop").Attribute("applicationPool"));
            Assert.True(this.engine.IsAppPoolExistingFromApplicationName("Shop"));

            this.engine.StopAppPoolFromApplicationName("Shop");
            Assert.Equal(ObjectState.Stopped, PoolState());
            this.engine.RestartAppPool("WebEngine_Shop");
            Assert.Equal(ObjectState.Started, PoolState());

            this.engine.RemoveAppPoolFromApplicationName("Shop");
            Assert.False(this.engine.IsAppPoolExistingFromApplicationName("Shop"));
        }

        private static ObjectState PoolState()
        {
            // A new ServerManager is made and disposed on every call, so each check reads the
            // current state.
            using (var manager = new ServerManager())
            {
                return manager.ApplicationPools.Single(p => p.Name == "WebEngine_Shop").State;
            }
        }
    }
}
