/*
 * Practitioner details in the ShaPreauth namespace: a license number, name, gender text, active
 * flag, and separate lists of qualifications, typed identifiers, telecom entries and addresses,
 * each wrapped in its own small class.
 */
namespace GALTATO.Fhir.Models.ShaPreauth
{
    public class PractitionerViewModel
    {
        public string PractionerLicenseNo { get; set; }
        public string Name { get; set; }
        public List<PractitionerQualificationViewModel> Qualification { get; set; }
        /// <summary>
        /// Each entry pairs a local identification type with its value.
        /// </summary>
        public List<PractitionerIdentificationViewModel> Identifiers { get; set; }
        public List<PractitionerTelecomViewModel> TelecomViewModels { get; set; }
        public List<PractitionerAddressViewModel> Addresses { get; set; }
        public bool Active { get; set; }
        public string Gender { get; set; }
    }

    public class PractitionerQualificationViewModel
    {
        public string Qualification { get; set; }
    }

    public class PractitionerIdentificationViewModel
    {
        public Enums.IdentificationType PractitionerIdentificationType { get; set; }
        public string Value { get; set; }
    }
    public class PractitionerTelecomViewModel
    {
        /// <summary>
        /// Typed by the FHIR contact point system, for example phone or email.
        /// </summary>
        public Hl7.Fhir.Model.ContactPoint.ContactPointSystem Type { get; set; }
        public string Value { get; set; }
    }
    public class PractitionerAddressViewModel
    {
        public string Address {  get; set; }
    }
}
