// Stand-in for the maker's common library, which can't be had here: only the service contracts
// and the enum that Scada.Common.Deployment calls.
namespace Scada.Common.Enums.Services
{
    /// <summary>
    /// Registry hive that a key is opened under.
    /// </summary>
    public enum RegistryRootKey
    {
        HKEY_LOCAL_MACHINE
    }
}

namespace Scada.Common.Contracts.Services
{
    using System;
    using Scada.Common.Enums.Services;

    /// <summary>
    /// Opens registry keys.
    /// </summary>
    public interface IRegistryService
    {
        bool TryOpenSubKey(RegistryRootKey rootKey, string name, bool writable, out IRegistryServiceKey key);
    }

    /// <summary>
    /// An open registry key.
    /// </summary>
    public interface IRegistryServiceKey : IDisposable
    {
        object GetValue(string name, object defaultValue);

        bool TryOpenSubKey(string name, out IRegistryServiceKey key);
    }

    /// <summary>
    /// Asks the file system whether files and directories exist.
    /// </summary>
    public interface IFileSystemService
    {
        bool FileExists(string path);

        bool DirectoryExists(string path);
    }

    /// <summary>
    /// Reads the process environment.
    /// </summary>
    public interface IEnvironmentService
    {
        string ExpandEnvironmentVariables(string name);
    }
}
