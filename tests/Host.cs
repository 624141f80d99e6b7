/*
 * Gives the test classes a common base that writes a fresh work folder and IIS configuration file,
 * points environment variables at them and composes the library's exports through MEF. Dispose
 * removes the folder and the registry keys that tests write. Tests run one at a time because
 * environment variables, the registry and the certificate store are shared across the process or
 * machine.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Scada.Common.Deployment.Tests
{
    using System;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.Win32;
    using Scada.Common.Deployment.Contracts.Models;
    using Scada.Common.Services;

    /// <summary>
    /// Composes the library as a caller does, over a registry folder, an IIS configuration file
    /// whose Default Web Site root is www/, and a work folder, all made anew for each test.
    /// </summary>
    public abstract class Host : IDisposable
    {
        /// <summary>
        /// Registry keys written through SetRegistryValue; Dispose deletes both trees so no value
        /// carries over into the next test.
        /// </summary>
        protected const string IisKey = "System\\CurrentControlSet\\Services\\W3SVC";

        protected const string MsDeployKey = "Software\\Microsoft\\IIS Extensions\\MSDeploy\\3";

        /// <summary>
        /// The registry path is fixed rather than per test, so values persist between tests until
        /// Dispose clears the keys.
        /// </summary>
        static Host()
        {
            // Read by Mono at the registry's first use.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "deployment-tests-registry"));
        }

        protected Host()
        {
            // A GUID in N format gives 32 hex digits without hyphens, a unique folder for each
            // test instance.
            this.Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            this.Root = Path.Combine(this.Folder, "www");
            Directory.CreateDirectory(this.Root);
            // The configuration's physicalPath uses %DEPLOY_TEST_DIR%/www, so this variable makes
            // the site root resolve to this test's www folder.
            Environment.SetEnvironmentVariable("DEPLOY_TEST_DIR", this.Folder);
            Environment.SetEnvironmentVariable("APPLICATIONHOST_CONFIG", this.ConfigPath);
            // A minimal configuration with one DefaultAppPool and a Default Web Site that has a
            // root application over www/ and a single http binding on port 80.
            new XDocument(new XElement("configuration", new XElement("system.applicationHost",
                new XElement("applicationPools", new XElement("add", new XAttribute("name", "DefaultAppPool"))),
                new XElement("sites", new XElement("site", new XAttribute("name", "Default Web Site"),
                    new XElement("application", new XAttribute("path", "/"),
                        new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", "%DEPLOY_TEST_DIR%/www"))),
                    new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "*:80:")))))))).Save(this.ConfigPath);

            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(IDeploymentEngine).Assembly), new AssemblyCatalog(typeof(RegistryService).Assembly));
            this.Container = new CompositionContainer(catalog);
        }

        protected string Folder { get; private set; }

        protected string Root { get; private set; }

        protected string ConfigPath
        {
            get { return Path.Combine(this.Folder, "applicationHost.config"); }
        }

        protected CompositionContainer Container { get; private set; }

        /// <summary>
        /// Loads a new copy from disk on every read, so edits to it take effect only after
        /// Document.Save to ConfigPath.
        /// </summary>
        protected XElement Config
        {
            get { return XDocument.Load(this.ConfigPath).Root; }
        }

        /// <summary>
        /// Makes a package that declares "IIS Web Application Name" and Greeting, with the given
        /// files (zip path, then text).
        /// </summary>
        protected string MakePackage(string name, params string[] files)
        {
            // ZipFile.Open in Create mode refuses an existing file, so each package name can be
            // used only once per test.
            string path = Path.Combine(this.Folder, name);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                WriteEntry(zip, "parameters.xml", "<parameters><parameter name=\"IIS Web Application Name\" defaultValue=\"Default Web Site/Shop\" />"
                    + "<parameter name=\"Greeting\" defaultValue=\"hello\" /></parameters>");
                // files alternates entry name and text; an odd count throws
                // IndexOutOfRangeException on the last name.
                for (int i = 0; i < files.Length; i += 2)
                {
                    WriteEntry(zip, files[i], files[i + 1]);
                }
            }

            // The using block has closed the archive, so the zip is complete on disk when its path
            // is returned.
            return path;
        }

        private static void WriteEntry(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                writer.Write(text);
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it along with missing parents; SetValue infers the
        /// kind, storing an int as a DWORD and a string as a string value.
        /// </summary>
        protected static void SetRegistryValue(string key, string name, object value)
        {
            using (RegistryKey created = Registry.LocalMachine.CreateSubKey(key))
            {
                created.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            this.Container.Dispose();
            // Passing false skips keys a test never created instead of throwing.
            Registry.LocalMachine.DeleteSubKeyTree(IisKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(MsDeployKey, false);
            Directory.Delete(this.Folder, true);
        }
    }
}
