/*
 * Assembly-level attribute that holds one identifier both as text and as a Guid, and can be built
 * from either form.
 */
using System;

namespace Pelredex.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PelredexUIDAttribute : Attribute
    {

        public PelredexUIDAttribute(string uid)
        {
            UID = uid;
            // If the text does not parse, TryParse leaves GUID at its default value, while UID
            // still keeps the raw string.
            Guid.TryParse(uid, out Guid guid);
            GUID = guid;
        }

        public PelredexUIDAttribute(Guid guid)
        {
            GUID = guid;
            UID = guid.ToString();
        }

        public string UID { get; private set; }
        public Guid GUID { get; private set; }
    }
}
