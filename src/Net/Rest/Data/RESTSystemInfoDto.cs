/*
 * Data contract for the /iprint/system JSON; CopyData joins its major and minor versions into a
 * "major.minor" string.
 */
using System.Runtime.Serialization;

namespace iPrint.Common.Net.Rest.Data
{
    [DataContract]
    internal class RESTSystemInfoDto
    {
        [DataMember(Name = "name")]
        public string ServerName { get; set; }

        [DataMember(Name = "majorVersion")]
        public int MajorVersion { get; set; }

        [DataMember(Name = "minorVersion")]
        public int MinorVersion { get; set; }
    }
}
