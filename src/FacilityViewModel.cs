/*
 * Describes a health facility by name, level, registry and licence codes, active flag and
 * organization type from the local enums.
 */
using GALTATO.Fhir.Models.Enums;

namespace GALTATO.Fhir.Models
{
    public class FacilityViewModel
    {
        public string Name { get; set; }
        public string Level { get; set; }
        public string KmflCode { get; set; }
        public string KmpdcCode { get; set; }
        public string LicenseCode { get; set; }
        public bool IsActive { get; set; }
        public OrganizationType Type { get; set; }
    }
}
