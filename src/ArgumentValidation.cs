namespace Scada.Common.Deployment
{
    using System;
    using System.IO;

    /// <summary>
    /// Argument checks shared by the models and engines; each exception names the parameter.
    /// </summary>
    internal static class ArgumentValidation
    {
        /// <summary>
        /// Throws when the value is null, empty or only white space.
        /// </summary>
        internal static void ValidateString(string name, string value)
        {
            Validate(name, value);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("The value must not be empty.", name);
            }
        }

        /// <summary>
        /// Throws when the value is null.
        /// </summary>
        internal static void Validate(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Throws as <see cref="ValidateString" /> does, and when the path holds an invalid path
        /// character.
        /// </summary>
        internal static void ValidateDirectoryPath(string name, string path)
        {
            ValidateString(name, path);
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                throw new ArgumentException("The path holds an invalid character.", name);
            }
        }
    }
}
