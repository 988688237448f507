/*
 * Data contract for a remote user record in JSON, with keys mapped by the DataMember names.
 * connectedSecure is nullable, so a missing key deserializes to null rather than false, which lets
 * readers tell "not reported" apart from "not secure".
 */
using System;
using System.Runtime.Serialization;

namespace iPrint.Common.Net.Rest.Data
{
    [DataContract]
    internal class RESTRemoteUserDto
    {
        [DataMember(Name = "id")]
        public string id { get; set; }

        [DataMember(Name = "guid")]
        public string guid { get; set; }

        [DataMember(Name = "typelessName")]
        public string typelessName { get; set; }

        [DataMember(Name = "fullName")]
        public string fullName { get; set; }

        [DataMember(Name = "foreignDn")]
        public string foreignDn { get; set; }

        [DataMember(Name = "localDn")]
        public string localDn { get; set; }

        [DataMember(Name = "connectedSecure")]
        public bool? connectedSecure { get; set; }

        [DataMember(Name = "localPassword")]
        public String localPassword { get; set; }
    }
}
