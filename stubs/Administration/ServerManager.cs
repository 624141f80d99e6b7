// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which needs IIS. It keeps
// IIS's configuration as IIS does, in an applicationHost.config-shaped XML file, at the path in the
// environment variable APPLICATIONHOST_CONFIG. A ServerManager reads the file when it is made and
// CommitChanges writes it back, after which that manager's configuration is read-only, as in IIS.
// A pool's run state is kept in memory for the process.
namespace Microsoft.Web.Administration
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting.Metadata.W3cXsd2001;
    using System.Xml.Linq;

    /// <summary>
    /// Run state of an application pool.
    /// </summary>
    public enum ObjectState
    {
        Started,
        Stopped
    }

    /// <summary>
    /// Request pipeline of an application pool.
    /// </summary>
    public enum ManagedPipelineMode
    {
        Integrated,
        Classic
    }

    /// <summary>
    /// Reads and writes the configuration file.
    /// </summary>
    public sealed class ServerManager : IDisposable
    {
        private readonly string path = Environment.GetEnvironmentVariable("APPLICATIONHOST_CONFIG");

        private readonly XDocument document;

        public ServerManager()
        {
            this.document = XDocument.Load(this.path);
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(this.document.Root.Element("system.applicationHost").Element("sites")); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(this.document.Root.Element("system.applicationHost").Element("applicationPools")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(this.document.Root);
        }

        public void CommitChanges()
        {
            this.document.Save(this.path);
            this.document.Changing += (sender, e) => { throw new InvalidOperationException("The configuration is read-only: it was committed."); };
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A list of configuration elements of one kind under a parent element.
    /// </summary>
    public abstract class ElementCollection<T> : IEnumerable<T>
        where T : ConfigurationElement
    {
        private readonly XElement parent;

        private readonly string name;

        private readonly Func<XElement, T> wrap;

        protected ElementCollection(XElement parent, string name, Func<XElement, T> wrap)
        {
            this.parent = parent;
            this.name = name;
            this.wrap = wrap;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // A copy, so an element can be removed while the list is walked.
            return this.parent.Elements(this.name).Select(this.wrap).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Remove(T element)
        {
            element.Element.Remove();
        }

        protected T Add(XElement element)
        {
            this.parent.Add(element);
            return this.wrap(element);
        }
    }

    /// <summary>
    /// The sites, looked up by name.
    /// </summary>
    public class SiteCollection : ElementCollection<Site>
    {
        internal SiteCollection(XElement parent)
            : base(parent, "site", e => new Site(e))
        {
        }

        /// <summary>
        /// Gets the site of that name, or null when there is none.
        /// </summary>
        public Site this[string name]
        {
            get { return this.FirstOrDefault(s => s.Name == name); }
        }
    }

    /// <summary>
    /// A web site with its applications and bindings.
    /// </summary>
    public class Site : ConfigurationElement
    {
        internal Site(XElement element)
            : base(element)
        {
        }

        internal string Name
        {
            get { return (string)this["name"]; }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(this.Element); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(this.Element.Element("bindings")); }
        }
    }

    /// <summary>
    /// The applications of a site.
    /// </summary>
    public class ApplicationCollection : ElementCollection<Application>
    {
        internal ApplicationCollection(XElement parent)
            : base(parent, "application", e => new Application(e))
        {
        }

        /// <summary>
        /// Adds an application with its root virtual directory at physicalPath.
        /// </summary>
        public Application Add(string path, string physicalPath)
        {
            return this.Add(new XElement("application", new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))));
        }
    }

    /// <summary>
    /// An application of a site.
    /// </summary>
    public class Application : ConfigurationElement
    {
        internal Application(XElement element)
            : base(element)
        {
        }

        public string Path
        {
            get { return (string)this["path"]; }
        }

        public string ApplicationPoolName
        {
            get { return (string)this["applicationPool"]; }
            set { this["applicationPool"] = value; }
        }

        public IEnumerable<VirtualDirectory> VirtualDirectories
        {
            get { return this.Element.Elements("virtualDirectory").Select(e => new VirtualDirectory(e)).ToList(); }
        }
    }

    /// <summary>
    /// A virtual directory of an application.
    /// </summary>
    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element)
            : base(element)
        {
        }

        public string PhysicalPath
        {
            get { return (string)this["physicalPath"]; }
        }
    }

    /// <summary>
    /// The bindings of a site.
    /// </summary>
    public class BindingCollection : ElementCollection<Binding>
    {
        internal BindingCollection(XElement parent)
            : base(parent, "binding", e => new Binding(e))
        {
        }

        /// <summary>
        /// Makes a binding that belongs to no site until it is added.
        /// </summary>
        public Binding CreateElement()
        {
            return new Binding(new XElement("binding"));
        }

        public Binding Add(Binding binding)
        {
            return this.Add(binding.Element);
        }
    }

    /// <summary>
    /// A binding of a site; the certificate hash is kept in hexadecimal.
    /// </summary>
    public class Binding : ConfigurationElement
    {
        internal Binding(XElement element)
            : base(element)
        {
        }

        public string Protocol
        {
            get { return (string)this["protocol"]; }
            set { this["protocol"] = value; }
        }

        public string BindingInformation
        {
            get { return (string)this["bindingInformation"]; }
            set { this["bindingInformation"] = value; }
        }

        public byte[] CertificateHash
        {
            get
            {
                var hash = (string)this["certificateHash"];
                return hash == null ? null : SoapHexBinary.Parse(hash).Value;
            }
            set { this["certificateHash"] = value == null ? null : new SoapHexBinary(value).ToString(); }
        }

        public string CertificateStoreName
        {
            get { return (string)this["certificateStoreName"]; }
            set { this["certificateStoreName"] = value; }
        }

        public void Delete()
        {
            this.Element.Remove();
        }
    }

    /// <summary>
    /// The application pools.
    /// </summary>
    public class ApplicationPoolCollection : ElementCollection<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement parent)
            : base(parent, "add", e => new ApplicationPool(e))
        {
        }

        public ApplicationPool Add(string name)
        {
            return this.Add(new XElement("add", new XAttribute("name", name)));
        }
    }

    /// <summary>
    /// An application pool. Its run state is not configuration: it is kept for the process, by
    /// name, and is Started until Stop.
    /// </summary>
    public class ApplicationPool : ConfigurationElement
    {
        private static readonly Dictionary<string, ObjectState> States = new Dictionary<string, ObjectState>(StringComparer.OrdinalIgnoreCase);

        internal ApplicationPool(XElement element)
            : base(element)
        {
        }

        public string Name
        {
            get { return (string)this["name"]; }
        }

        public string ManagedRuntimeVersion
        {
            get { return (string)this["managedRuntimeVersion"]; }
            set { this["managedRuntimeVersion"] = value; }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get { return (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), (string)this["managedPipelineMode"] ?? "Integrated"); }
            set { this["managedPipelineMode"] = value; }
        }

        public ObjectState State
        {
            get
            {
                ObjectState state;
                return States.TryGetValue(this.Name, out state) ? state : ObjectState.Started;
            }
        }

        public void Start()
        {
            States[this.Name] = ObjectState.Started;
        }

        public void Stop()
        {
            States[this.Name] = ObjectState.Stopped;
        }
    }

    /// <summary>
    /// The configuration of the whole server.
    /// </summary>
    public class Configuration
    {
        private readonly XElement root;

        internal Configuration(XElement root)
        {
            this.root = root;
        }

        /// <summary>
        /// Gets a section set for locationPath, under &lt;location path="…"&gt;, making what is
        /// missing.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement current = this.root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == locationPath);
            if (current == null)
            {
                current = new XElement("location", new XAttribute("path", locationPath));
                this.root.Add(current);
            }

            foreach (string name in sectionPath.Split('/'))
            {
                XElement child = current.Element(name);
                if (child == null)
                {
                    child = new XElement(name);
                    current.Add(child);
                }

                current = child;
            }

            return new ConfigurationSection(current);
        }
    }

    /// <summary>
    /// An element of the configuration file, whose attributes are set by name.
    /// </summary>
    public abstract class ConfigurationElement
    {
        protected ConfigurationElement(XElement element)
        {
            this.Element = element;
        }

        internal XElement Element { get; private set; }

        public object this[string attributeName]
        {
            get { return (string)this.Element.Attribute(attributeName); }
            set { this.Element.SetAttributeValue(attributeName, value); }
        }
    }

    /// <summary>
    /// A configuration section.
    /// </summary>
    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element)
            : base(element)
        {
        }
    }
}
