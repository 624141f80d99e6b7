using Scada.Common.Deployment.Contracts.Models;

namespace Scada.Common.Deployment.Models
{
    /// <summary>
    /// Model object to ensure package consistency.
    /// </summary>
    /// <seealso cref="Scada.Common.Deployment.Contracts.Models.IPackage" />
    public class Package 
        : IPackage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Package" /> class.
        /// </summary>
        /// <param name="packageName">Name of the package.</param>
        /// <param name="packagePath">The package path.</param>
        /// <param name="packageVersion">The package version.</param>
        public Package(string packageName, string packagePath, string packageVersion)
        {
            // The package path goes through directory-path validation, not plain string
            // validation. Version must be non-empty because application matching trims it at its
            // last dot.
            ArgumentValidation.ValidateString("packageName", packageName);
            ArgumentValidation.ValidateDirectoryPath("packagePath", packagePath);
            ArgumentValidation.ValidateString("packageVersion", packageVersion);

            // All three values are fixed after construction, so one package instance can be shared
            // safely by several applications.
            PackageName = packageName;
            Path = packagePath;
            Version = packageVersion;
        }

        /// <summary>
        /// Gets the package name.
        /// </summary>
        /// <value>
        /// The package name.
        /// </value>
        public string PackageName { get; private set; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; private set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; private set; }
    }
}
