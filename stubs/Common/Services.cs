// Stand-in for the maker's common library, which can't be had here: one MEF export of each
// service, over Microsoft.Win32.Registry, System.IO and System.Environment.
namespace Scada.Common.Services
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using Microsoft.Win32;
    using Scada.Common.Contracts.Services;
    using Scada.Common.Enums.Services;

    /// <summary>
    /// Registry service over Microsoft.Win32.Registry.
    /// </summary>
    [Export(typeof(IRegistryService))]
    public class RegistryService : IRegistryService
    {
        public bool TryOpenSubKey(RegistryRootKey rootKey, string name, bool writable, out IRegistryServiceKey key)
        {
            // RegistryRootKey has the machine hive alone.
            return RegistryServiceKey.TryWrap(Registry.LocalMachine.OpenSubKey(name, writable), out key);
        }
    }

    /// <summary>
    /// An open Microsoft.Win32.RegistryKey.
    /// </summary>
    public class RegistryServiceKey : IRegistryServiceKey
    {
        private readonly RegistryKey key;

        private RegistryServiceKey(RegistryKey key)
        {
            this.key = key;
        }

        internal static bool TryWrap(RegistryKey opened, out IRegistryServiceKey key)
        {
            key = opened == null ? null : new RegistryServiceKey(opened);
            return key != null;
        }

        public object GetValue(string name, object defaultValue)
        {
            return this.key.GetValue(name, defaultValue);
        }

        public bool TryOpenSubKey(string name, out IRegistryServiceKey key)
        {
            return TryWrap(this.key.OpenSubKey(name), out key);
        }

        public void Dispose()
        {
            this.key.Dispose();
        }
    }

    /// <summary>
    /// File system service over System.IO.
    /// </summary>
    [Export(typeof(IFileSystemService))]
    public class FileSystemService : IFileSystemService
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
    }

    /// <summary>
    /// Environment service over System.Environment.
    /// </summary>
    [Export(typeof(IEnvironmentService))]
    public class EnvironmentService : IEnvironmentService
    {
        public string ExpandEnvironmentVariables(string name)
        {
            return Environment.ExpandEnvironmentVariables(name);
        }
    }
}
