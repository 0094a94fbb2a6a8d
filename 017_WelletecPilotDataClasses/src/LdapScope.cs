/*
 * LDAP search scopes; the XmlEnum names make XML serialization write base, one and sub in
 * lowercase.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [Serializable]
    public enum LdapScope
    {
        [XmlEnum(Name = "base")]
        Base,
        [XmlEnum(Name = "one")]
        One,
        [XmlEnum(Name = "sub")]
        Sub
    }
}
