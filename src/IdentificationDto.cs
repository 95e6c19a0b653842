/*
 * One identifier for a person: local-enum type, number, and country code defaulting to KE.
 */
using Hl7.Fhir.Model;


namespace GALTATO.Fhir.Models
{
    public class IdentificationDto
    {
        public Enums.IdentificationType IdentificationType { get; set; }
        public string IdentificationNumber { get; set; }
        public string CountryCode { get; set; } = "KE";        
    }
}
