using Scada.Common.Deployment.Contracts.Models;

namespace Scada.Common.Deployment.Models
{
    /// <summary>
    /// IIS Application
    /// </summary>
    /// <seealso cref="Scada.Common.Deployment.Contracts.Models.IApplication" />
    public class Application
        : IApplication
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Application" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="path">The path.</param>
        /// <param name="isWebEngine">if set to <c>true</c> [is web engine].</param>
        /// <param name="webEngineVersion">The web engine version.</param>
        /// <param name="package">The package.</param>
        public Application(string name, string displayName, string path, bool isWebEngine, string webEngineVersion,
            IPackage package)
        {
            // Name, display name and path must pass string validation. The web engine version and
            // the package are not checked and may be null, as they are for workspace folders and
            // for applications with no matching package.
            ArgumentValidation.ValidateString("name", name);
            ArgumentValidation.ValidateString("displayName", displayName);
            ArgumentValidation.ValidateString("path", path);

            // Name holds the IIS application path, for example "/" or "/App". DisplayName holds
            // the form shown to users, for example "root" or "App". Path holds the expanded
            // physical directory.
            Name = name;
            DisplayName = displayName;
            Path = path;
            IsWebEngine = isWebEngine;
            WebEngineVersion = webEngineVersion;
            Package = package;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is web engine.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is web engine; otherwise, <c>false</c>.
        /// </value>
        public bool IsWebEngine { get; private set; }

        /// <summary>
        /// Gets the web engine version.
        /// </summary>
        /// <value>
        /// The web engine version.
        /// </value>
        public string WebEngineVersion { get; private set; }

        /// <summary>
        /// Gets the package.
        /// </summary>
        /// <value>
        /// The package.
        /// </value>
        public IPackage Package { get; private set; }
    }
}
