// Stand-in for Web Deploy's API (Microsoft.Web.Deployment), which can't be had here. It syncs a
// package for real: a zip file whose parameters.xml at its root declares the parameters and whose
// other entries are the application's files, into the folder of an application of the IIS stand-in.
namespace Microsoft.Web.Deployment
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.Web.Administration;

    /// <summary>
    /// Kinds of source and destination.
    /// </summary>
    public enum DeploymentWellKnownProvider
    {
        Package,
        Iis
    }

    /// <summary>
    /// Error codes of a failed sync.
    /// </summary>
    public enum DeploymentErrorCode
    {
        SiteDoesNotExist
    }

    /// <summary>
    /// Opens a source.
    /// </summary>
    public static class DeploymentManager
    {
        public static DeploymentObject CreateObject(DeploymentProviderOptions providerOptions, DeploymentBaseOptions baseOptions)
        {
            return new DeploymentObject(providerOptions.Path);
        }
    }

    /// <summary>
    /// A provider and the path it works on.
    /// </summary>
    public class DeploymentProviderOptions
    {
        public DeploymentProviderOptions(DeploymentWellKnownProvider provider)
        {
        }

        public string Path { get; set; }
    }

    /// <summary>
    /// Tracing of one side of a sync, and its link extensions, a named list.
    /// </summary>
    public class DeploymentBaseOptions
    {
        public event EventHandler<DeploymentTraceEventArgs> Trace;

        public TraceLevel TraceLevel { get; set; }

        public string UserAgent { get; set; }

        public List<DeploymentLinkExtension> LinkExtensions { get; } = new List<DeploymentLinkExtension>
        {
            new DeploymentLinkExtension("AppPoolExtension"),
            new DeploymentLinkExtension("ContentExtension"),
            new DeploymentLinkExtension("CertificateExtension")
        };

        internal void OnTrace(object sender, TraceLevel level, string message)
        {
            if (level <= this.TraceLevel && this.Trace != null)
            {
                this.Trace(sender, new DeploymentTraceEventArgs(level, message));
            }
        }
    }

    /// <summary>
    /// A link extension, enabled until disabled.
    /// </summary>
    public class DeploymentLinkExtension
    {
        internal DeploymentLinkExtension(string name)
        {
            this.Name = name;
            this.Enabled = true;
        }

        public string Name { get; private set; }

        public bool Enabled { get; set; }
    }

    /// <summary>
    /// One traced message.
    /// </summary>
    public class DeploymentTraceEventArgs : EventArgs
    {
        internal DeploymentTraceEventArgs(TraceLevel level, string message)
        {
            this.EventLevel = level;
            this.Message = message;
        }

        public TraceLevel EventLevel { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// How a sync runs: WhatIf changes nothing, DeleteDestination deletes what the source lacks.
    /// Rules are a named list.
    /// </summary>
    public class DeploymentSyncOptions
    {
        public bool WhatIf { get; set; }

        public bool DeleteDestination { get; set; }

        public List<string> Rules { get; } = new List<string> { "BlockHarmfulDeleteOperations", "BlockUnsupportedDeleteOperations" };
    }

    /// <summary>
    /// A parameter that the package declares.
    /// </summary>
    public class DeploymentSyncParameter
    {
        internal DeploymentSyncParameter(string defaultValue)
        {
            this.DefaultValue = defaultValue;
            this.Value = defaultValue;
        }

        internal string DefaultValue { get; private set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The package's parameters, by name.
    /// </summary>
    public class DeploymentSyncParameterCollection : Dictionary<string, DeploymentSyncParameter>
    {
    }

    /// <summary>
    /// What a sync changed, or in a dry run would have changed.
    /// </summary>
    public class DeploymentChangeSummary
    {
        public long BytesCopied { get; internal set; }

        public int ObjectsAdded { get; internal set; }

        public int ObjectsUpdated { get; internal set; }

        public int ObjectsDeleted { get; internal set; }

        public int Errors { get; internal set; }

        public int Warnings { get; internal set; }

        public int ParameterChanges { get; internal set; }

        public int TotalChanges
        {
            get { return this.ObjectsAdded + this.ObjectsUpdated + this.ObjectsDeleted + this.ParameterChanges; }
        }
    }

    /// <summary>
    /// A failed sync, with its error code.
    /// </summary>
    [Serializable]
    public class DeploymentDetailedException : Exception
    {
        internal DeploymentDetailedException(DeploymentErrorCode errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public DeploymentErrorCode ErrorCode { get; private set; }
    }

    /// <summary>
    /// A package opened as a source.
    /// </summary>
    public class DeploymentObject : IDisposable
    {
        private const string PARAMETERS_FILE = "parameters.xml";

        private const string APPLICATION_NAME_PARAMETER = "IIS Web Application Name";

        /// <summary>
        /// The package's files by their path in the zip.
        /// </summary>
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        internal DeploymentObject(string packagePath)
        {
            this.SyncParameters = new DeploymentSyncParameterCollection();
            using (ZipArchive zip = ZipFile.OpenRead(packagePath))
            {
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    using (Stream stream = entry.Open())
                    {
                        if (entry.FullName == PARAMETERS_FILE)
                        {
                            foreach (XElement parameter in XDocument.Load(stream).Root.Elements("parameter"))
                            {
                                this.SyncParameters.Add((string)parameter.Attribute("name"), new DeploymentSyncParameter((string)parameter.Attribute("defaultValue")));
                            }

                            continue;
                        }

                        var content = new MemoryStream();
                        stream.CopyTo(content);
                        this.files.Add(entry.FullName, content.ToArray());
                    }
                }
            }
        }

        public DeploymentSyncParameterCollection SyncParameters { get; private set; }

        /// <summary>
        /// Syncs the package to the application that the "IIS Web Application Name" parameter
        /// names, e.g. "Default Web Site/Shop".
        /// </summary>
        public DeploymentChangeSummary SyncTo(DeploymentProviderOptions providerOptions, DeploymentBaseOptions baseOptions, DeploymentSyncOptions syncOptions)
        {
            var summary = new DeploymentChangeSummary();
            summary.ParameterChanges = this.SyncParameters.Values.Count(p => p.Value != p.DefaultValue);
            string[] names = this.SyncParameters[APPLICATION_NAME_PARAMETER].Value.Split(new[] { '/' }, 2);
            string applicationPath = "/" + (names.Length > 1 ? names[1] : string.Empty);

            using (ServerManager manager = new ServerManager())
            {
                Site site = manager.Sites[names[0]];
                if (site == null)
                {
                    throw new DeploymentDetailedException(DeploymentErrorCode.SiteDoesNotExist, string.Format("Site '{0}' does not exist.", names[0]));
                }

                Application application = site.Applications.FirstOrDefault(a => string.Equals(a.Path, applicationPath, StringComparison.OrdinalIgnoreCase));
                string folder = application != null
                    ? application.VirtualDirectories.First().PhysicalPath
                    : Path.Combine(site.Applications.First(a => a.Path == "/").VirtualDirectories.First().PhysicalPath, names[1]);
                folder = Path.GetFullPath(Environment.ExpandEnvironmentVariables(folder));

                var packageFiles = new HashSet<string>();
                foreach (KeyValuePair<string, byte[]> file in this.files)
                {
                    string destination = Path.Combine(folder, file.Key.Replace('/', Path.DirectorySeparatorChar));
                    packageFiles.Add(destination);
                    if (!File.Exists(destination))
                    {
                        summary.ObjectsAdded++;
                        baseOptions.OnTrace(this, TraceLevel.Info, string.Format("Adding file ({0}).", destination));
                    }
                    else if (!File.ReadAllBytes(destination).SequenceEqual(file.Value))
                    {
                        summary.ObjectsUpdated++;
                        baseOptions.OnTrace(this, TraceLevel.Info, string.Format("Updating file ({0}).", destination));
                    }
                    else
                    {
                        continue;
                    }

                    summary.BytesCopied += file.Value.Length;
                    if (!syncOptions.WhatIf)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        File.WriteAllBytes(destination, file.Value);
                    }
                }

                if (syncOptions.DeleteDestination && Directory.Exists(folder))
                {
                    foreach (string existing in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => !packageFiles.Contains(f)))
                    {
                        summary.ObjectsDeleted++;
                        baseOptions.OnTrace(this, TraceLevel.Info, string.Format("Deleting file ({0}).", existing));
                        if (!syncOptions.WhatIf)
                        {
                            File.Delete(existing);
                        }
                    }
                }

                if (!syncOptions.WhatIf && application == null)
                {
                    site.Applications.Add(applicationPath, folder);
                    manager.CommitChanges();
                }
            }

            return summary;
        }

        public void Dispose()
        {
        }
    }
}
