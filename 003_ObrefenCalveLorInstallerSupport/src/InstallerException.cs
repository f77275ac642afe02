/*
 * Defines a serializable exception type for installer failures with the four usual constructors;
 * the protected one rebuilds an instance from serialized data so it can pass across serialization
 * boundaries.
 */
using System;
using System.Runtime.Serialization;

namespace Obrefen.CalveLor.Installer.Support
{
    [Serializable]
    public class InstallerException : Exception
    {
        public InstallerException()
        {
        }

        public InstallerException(string message)
            : base(message)
        {
        }

        public InstallerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InstallerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
