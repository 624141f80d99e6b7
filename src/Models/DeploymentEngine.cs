/*
 * Runs Web Deploy syncs from a package file to the IIS provider, and is exported through MEF as
 * the IDeploymentEngine implementation. Deploy, ChangeDeployment and RemoveDeployment all funnel
 * into RunDeploy, and the only difference between them is the delete flag. Parameter values are
 * not set directly: GenerateSetParamsAction builds a deferred action, which RunDeploy applies once
 * the package source object exists and before SyncTo runs. Trace output from both endpoints, and
 * the final change counts, go to the progress logger. Any failure inside RunDeploy is rethrown as
 * a DeploymentEngineException.
 */
namespace Scada.Common.Deployment.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.IO;
    using Contracts.Models;
    using Scada.Common.Contracts.Services;
    using global::Microsoft.Web.Deployment;
    using NLog;
    using Scada.Common.Enums.Services;
    using Properties;

    [Export(typeof (IDeploymentEngine))]
    internal class DeploymentEngine : IDeploymentEngine
    {
        private readonly IRegistryService registry;
        /// <summary>
        /// Static, so every instance shares one logger, looked up by name from LoggerNames.
        /// </summary>
        private static readonly Logger ProgressLogger = LogManager.GetLogger(Logging.LoggerNames.PROGRESS_LOGGER);

        private readonly IFileSystemService fileSystem;

        /// <summary>
        /// MEF supplies the registry and file system services through this constructor when it
        /// composes the export.
        /// </summary>
        [ImportingConstructor]
        internal DeploymentEngine(IRegistryService registrySrv, IFileSystemService fileSystemSrv)
        {
            this.registry = registrySrv;
            this.fileSystem = fileSystemSrv;
        }

        /// <summary>
        /// Reads InstallPath from the MSDeploy\3 key under HKLM and returns true only when that
        /// directory exists. A missing key, a missing directory or any thrown exception all give
        /// false.
        /// </summary>
        public bool IsMsDeployInstalled()
        {
            try
            {
                IRegistryServiceKey k;
                if(this.registry.TryOpenSubKey(RegistryRootKey.HKEY_LOCAL_MACHINE, "Software\\Microsoft\\IIS Extensions\\MSDeploy\\3", false, out k))
                {
                    // Disposes the opened key on the return path as well as on exceptions.
                    using(k)
                    {
                        string val = Convert.ToString(k.GetValue("InstallPath", ""));
                        return this.fileSystem.DirectoryExists(val);
                    }
                }
            }
            catch(Exception)
            { }

            // Reached when the key could not be opened, or when any registry or file system call
            // threw, because the empty catch above swallows every exception.
            return false;
        }

        /// <summary>
        /// The returned delegate does nothing until RunDeploy calls it, so the parameters sequence
        /// is enumerated at sync time, not here. The application name is always set first, so a
        /// caller parameter with the same name overwrites it.
        /// </summary>
        private Action<DeploymentSyncParameterCollection> GenerateSetParamsAction(string applicationName, IEnumerable<IPackageParameter> parameters)
        {
            return delegate(DeploymentSyncParameterCollection collection)
                {
                    // For example, applicationName "Hmi" becomes "Default Web Site/Hmi"; the site
                    // is fixed.
                    this.AddOneParameter(collection, "IIS Web Application Name", string.Format("Default Web Site/{0}", applicationName));
                    foreach(IPackageParameter parameter in parameters)
                    {
                        this.AddOneParameter(collection, parameter.Name, parameter.Value);
                    }
                };
        }

        /// <summary>
        /// Only assigns parameters the package already declares and never adds new ones. An unknown
        /// name throws, which aborts RunDeploy before SyncTo makes any change.
        /// </summary>
        private void AddOneParameter(DeploymentSyncParameterCollection collection, string name, string value)
        {
            DeploymentSyncParameter param;
            if(collection.TryGetValue(name, out param) == false)
            {
                throw new DeploymentEngineException(string.Format("Package does not define parameter '{0}'.", name));
            }

            param.Value = value;
        }

        /// <summary>
        /// Arguments are checked before any Web Deploy work starts. Passing delete as false syncs
        /// the package without removing destination objects that the package lacks.
        /// </summary>
        public IDeploymentResult Deploy(string path, string applicationName, IEnumerable<IPackageParameter> parameters, bool simulateOnly)
        {
            ArgumentValidation.ValidateString("path", path);
            ArgumentValidation.ValidateString("applicationName", applicationName);
            ArgumentValidation.Validate("parameters", parameters);

            return this.RunDeploy(path, this.GenerateSetParamsAction(applicationName, parameters), simulateOnly, false);
        }

        /// <summary>
        /// Sets only the application name parameter and passes delete as true. The package file is
        /// still required, because RunDeploy checks that it exists.
        /// </summary>
        public IDeploymentResult RemoveDeployment(string path, string applicationName, bool simulateOnly)
        {
            ArgumentValidation.ValidateString("path", path);
            ArgumentValidation.ValidateString("applicationName", applicationName);

            return this.RunDeploy(path, this.GenerateSetParamsAction(applicationName, new IPackageParameter[0]), simulateOnly, true);
        }

        /// <summary>
        /// Same sync as Deploy: re-applying the package with new parameter values is what performs
        /// the change.
        /// </summary>
        public IDeploymentResult ChangeDeployment(string path, string applicationName, IEnumerable<IPackageParameter> parameters, bool simulateOnly)
        {
            return this.Deploy(path, applicationName, parameters, simulateOnly);
        }

        /// <summary>
        /// Builds the sync options, opens the package as the source, applies parameters, syncs to
        /// IIS, logs the summary counts and wraps them in a DeploymentResult.
        /// </summary>
        private DeploymentResult RunDeploy(string path, Action<DeploymentSyncParameterCollection> setParamsAction, bool simulateOnly, bool delete)
        {
            try
            {
                DeploymentSyncOptions syncOptions = new DeploymentSyncOptions();
                // With WhatIf set, Web Deploy computes the change summary without applying it, so
                // a simulated run returns realistic counts.
                syncOptions.WhatIf = simulateOnly;
                syncOptions.DeleteDestination = delete;
                // These default blocking rules are dropped only for removal, so that Web Deploy
                // does not block those delete operations.
                if(delete)
                {
                    syncOptions.Rules.Remove("BlockHarmfulDeleteOperations");
                    syncOptions.Rules.Remove("BlockUnsupportedDeleteOperations");
                }

                // The source and destination options are configured identically, but as separate
                // objects; both route Web Deploy trace events to deploymentBaseOptions_Trace.
                DeploymentBaseOptions sourceBaseOptions = new DeploymentBaseOptions();
                sourceBaseOptions.Trace += this.deploymentBaseOptions_Trace;
                sourceBaseOptions.TraceLevel = TraceLevel.Info;
                sourceBaseOptions.UserAgent = "DeploymentEngine";

                DeploymentBaseOptions destBaseOptions = new DeploymentBaseOptions();
                destBaseOptions.Trace += this.deploymentBaseOptions_Trace;
                destBaseOptions.TraceLevel = TraceLevel.Info;
                destBaseOptions.UserAgent = "DeploymentEngine";

                // Turns off these three link extensions on the source side only; every other
                // extension keeps its default state.
                foreach(DeploymentLinkExtension ext in sourceBaseOptions.LinkExtensions)
                {
                    if(ext.Name == "AppPoolExtension")
                    {
                        ext.Enabled = false;
                    }
                    else if(ext.Name == "ContentExtension")
                    {
                        ext.Enabled = false;
                    }
                    else if(ext.Name == "CertificateExtension")
                    {
                        ext.Enabled = false;
                    }
                }

                DeploymentProviderOptions source = new DeploymentProviderOptions(DeploymentWellKnownProvider.Package);
                source.Path = path;
                // Checked up front for a readable message. Because this runs inside the try, the
                // caller sees it wrapped, e.g. "The deployment action has failed: The following
                // package file is missing: C:\p.zip".
                if(!File.Exists(source.Path))
                {
                    throw new DeploymentEngineException(string.Format("The following package file is missing: {0}", source.Path));
                }

                // The target has no path of its own; the application location comes from the "IIS
                // Web Application Name" parameter set below.
                DeploymentProviderOptions target = new DeploymentProviderOptions(DeploymentWellKnownProvider.Iis);

                // Disposes the source object once the summary has been read, including when an
                // exception is thrown.
                using(DeploymentObject localSource = DeploymentManager.CreateObject(source, sourceBaseOptions))
                {
                    // Must run before SyncTo, which uses these parameter values.
                    setParamsAction(localSource.SyncParameters);
                    DeploymentChangeSummary changeSummary = localSource.SyncTo(target, destBaseOptions, syncOptions);
                    // BytesCopied is only logged here; the other counts are also returned through
                    // DeploymentResult.
                    ProgressLogger.Info(Resources.DeployEngine_BytesCopied, changeSummary.BytesCopied);
                    ProgressLogger.Info(Resources.DeployEngine_ObjectsAdded, changeSummary.ObjectsAdded);
                    ProgressLogger.Info(Resources.DeployEngine_ObjectsUpdated, changeSummary.ObjectsUpdated);
                    ProgressLogger.Info(Resources.DeployEngine_ObjectsDeleted, changeSummary.ObjectsDeleted);
                    ProgressLogger.Info(Resources.DeployEngine_Errors, changeSummary.Errors);
                    ProgressLogger.Info(Resources.DeployEngine_Warnings, changeSummary.Warnings);
                    ProgressLogger.Info(Resources.DeployEngine_ParametersChanges, changeSummary.ParameterChanges);
                    ProgressLogger.Info(Resources.DeployEngine_TotalChanges, changeSummary.TotalChanges);

                    return new DeploymentResult(changeSummary);
                }
            }
            catch(DeploymentDetailedException ex)
            {
                // A missing site gets a fixed message and no inner exception; every other detailed
                // error keeps the original exception as its inner exception.
                if(ex.ErrorCode == DeploymentErrorCode.SiteDoesNotExist)
                {
                    throw new DeploymentEngineException("The defined web application does not exist.");
                }

                throw new DeploymentEngineException(string.Format("The deployment action has failed: {0}", ex.Message), ex);
            }
            catch(Exception ex)
            {
                // Also catches the DeploymentEngineExceptions thrown above for a missing file or
                // an unknown parameter, and prefixes their messages.
                throw new DeploymentEngineException(string.Format("The deployment action has failed: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Maps trace levels to logger levels: Info to Info, Warning to Warn, Verbose to Trace, Off
        /// to nothing, and Error or any other value to Error.
        /// </summary>
        private void deploymentBaseOptions_Trace(object sender, DeploymentTraceEventArgs e)
        {
            switch(e.EventLevel)
            {
                case TraceLevel.Info:
                    ProgressLogger.Info(e.Message);
                    break;

                case TraceLevel.Warning:
                    ProgressLogger.Warn(e.Message);
                    break;

                case TraceLevel.Verbose:
                    ProgressLogger.Trace(e.Message);
                    break;

                case TraceLevel.Off:
                    break;

                case TraceLevel.Error:
                default:
                    ProgressLogger.Error(e.Message);
                    break;
            }
        }
    }
}
