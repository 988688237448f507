/*
 * Data contract for the user JSON returned by the v2 login call; DataPopulator.CopyData reads
 * firstName, lastName and dn into the UserProfile.
 */
using System.Runtime.Serialization;

namespace iPrint.Common.Net.Rest.Data
{
    [DataContract]
    internal class RESTiPrintUserDto
    {
        [DataMember(Name = "firstName")]
        public string firstName { get; set; }

        [DataMember(Name = "lastName")]
        public string lastName { get; set; }

        [DataMember(Name = "guid")]
        public string guid { get; set; }

        [DataMember(Name = "displayName")]
        public string displayName { get; set; }

        [DataMember(Name = "typelessName")]
        public string typelessName { get; set; }

        [DataMember(Name = "dn")]
        public string dn { get; set; }
    }
}
