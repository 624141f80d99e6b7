using System;
using Scada.Common.Deployment.Contracts.Models;

namespace Scada.Common.Deployment.Models
{
    /// <summary>
    /// Certificate identified by its subject and optionally its thumbprint.
    /// </summary>
    /// <seealso cref="Scada.Common.Deployment.Contracts.Models.ICertificate" />
    public class Certificate
        : ICertificate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Certificate" /> class.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="thumb">The thumb.</param>
        public Certificate(string subject,
            string thumb = null)
        {
            // An invalid subject is rejected here, before any property is set.
            ArgumentValidation.ValidateString("subject", subject);

            // A null or empty thumbprint makes certificate lookup match on the subject instead.
            Thumbprint = thumb;
            // A leading "CN=" is removed so Subject always holds the bare name. For example,
            // "CN=host" and "host" both give Subject "host". The check is case-sensitive, so
            // "cn=host" is kept as is.
            if (subject.StartsWith("CN="))
            {
                //Strip CN=
                Subject = subject.Substring(3);
            }
            else
            {
                Subject = subject;
            }
        }

        /// <summary>
        /// Gets the subject.
        /// </summary>
        /// <returns></returns>
        public string GetSubjectName()
        {
            //https://msdn.microsoft.com/en-us/library/system.security.cryptography.x509certificates.x509certificate.getnameinfo(v=vs.110).aspx
            //IIS does not set the friendly name
            return "CN=" + Subject;
        }

        /// <summary>
        /// Gets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        public string Subject { get; private set; }

        /// <summary>
        /// Gets the thumbprint.
        /// </summary>
        /// <value>
        /// The thumbprint.
        /// </value>
        public string Thumbprint { get; private set; }
    }
}
