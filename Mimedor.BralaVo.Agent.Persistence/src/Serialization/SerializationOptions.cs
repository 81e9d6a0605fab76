using System;

namespace Mimedor.BralaVo.Agent.Persistence.Serialization
{
    /// <summary>
    /// Options to customize serialized XML artifacts.
    /// </summary>
    [Flags]
    public enum SerializationOptions
    {
        /// <summary>
        /// Zero keeps the default output; combine flags with bitwise OR.
        /// </summary>
        None = 0,

        /// <summary>
        /// Serializes the XML without any namespaces making it smaller. This will break any reference to
        /// any namespace-qualified elements.
        /// </summary>
        WithoutNamespaces = 1 << 0,

        /// <summary>
        /// Keeps every part of the object inside the one serialized document, as the packager needs
        /// for the spec it hashes and stores; this serializer writes no part to a separate file.
        /// </summary>
        SuppressOutOfBandFileExtraction = 1 << 1,

        /// <summary>
        /// Leaves out the leading XML declaration, for XML text that is embedded rather than saved.
        /// </summary>
        OmitXmlDeclaration = 1 << 2
    }
}
