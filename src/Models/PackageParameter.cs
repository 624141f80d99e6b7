namespace Scada.Common.Deployment.Models
{
    using Contracts.Models;

    /// <summary>
    /// Package parameter implementation.
    /// <seealso cref="Scada.Common.Deployment.Contracts.Models.IPackageParameter" />
    /// </summary>
    /// <seealso cref="Scada.Common.Deployment.Contracts.Models.IPackageParameter" />
    public class PackageParameter : IPackageParameter
    {
        /// <summary>
        /// Name of parameter
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Value of parameter
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageParameter" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public PackageParameter(string name, string value)
        {
            // Both values are stored exactly as given, with no validation, so a null or empty name
            // or value passes through and is exposed unchanged to anyone reading this parameter.
            Name = name;
            Value = value;
        }
    }
}
