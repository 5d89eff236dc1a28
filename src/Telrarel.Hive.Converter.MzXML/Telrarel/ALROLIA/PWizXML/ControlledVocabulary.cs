/*
 * Holds a controlled vocabulary's identifier, URI, full name and version as a mutable value type
 * whose properties only read and write their backing fields.
 */
using System;

namespace Telrarel.ALROLIA.PWizXML
{
    /// <summary>
    /// Being a struct, each assignment copies it, and a default instance has all four strings null.
    /// </summary>
    public struct ControlledVocabulary
    {
        private string id;
        private string URIPrivate;
        private string fullName;
        private string version;

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string URI
        {
            get { return URIPrivate; }
            set { URIPrivate = value; }
        }

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }
    }
}
