using System;

namespace Obrefen.CalveLor.Installer.Support
{
    /// <summary>
    /// Only one instance is allowed per target, so a build carries a single set of revision
    /// details. The values are kept exactly as passed, including null.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class BuildInfoAttribute : Attribute
    {
        private readonly string calveLorRevision;
        private readonly string identifier;
        private readonly string installerRevision;

        /// <summary>
        /// Argument order is identifier, CalveLor revision, installer revision. This differs from
        /// the field order, so positional uses must follow this signature.
        /// </summary>
        public BuildInfoAttribute(string identifier, string calveLorRevision, string installerRevision)
        {
            this.identifier = identifier;
            this.calveLorRevision = calveLorRevision;
            this.installerRevision = installerRevision;
        }

        public string CalveLorRevision
        {
            get { return this.calveLorRevision; }
        }

        public string Identifier
        {
            get { return this.identifier; }
        }

        public string InstallerRevision
        {
            get { return this.installerRevision; }
        }
    }
}
