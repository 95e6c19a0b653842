/*
 * Person record for a client, with residence, contact, identification and next-of-kin details;
 * Country defaults to the ISO code for Kenya.
 */
using Hl7.Fhir.Model;
namespace GALTATO.Fhir.Models
{
    public class ClientViewModel
    {
        public string ClientNumber { get; set; }
        public string ClientRegistryNumber { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public AdministrativeGender Gender { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string MaritalStatus { get; set; }
        public ResidenceDto Residence { get; set; }
        public string Country { get; set; } = "KE";
        public List<IdentificationDto> Identifications { get; set; }
        public ContactDto Contact { get; set; }
        public bool IsAlive { get; set; }
        /// <summary>
        /// Starts as an empty list so callers can add without a null check, unlike Identifications,
        /// which stays null until set.
        /// </summary>
        public List<NextOfKinDto> NextOfKins { get; set; } = new List<NextOfKinDto>();
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DateOfDeath { get; set; }
    }

    public class ContactDto
    {
        public string PrimaryPhone { get; set; }
        public string SecondaryPhone { get; set; }
        public string EmailAddress { get; set; }
    }
}
