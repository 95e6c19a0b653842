/*
 * Mirrors ClaimViewModel's fields, reusing its Insurance, Diagnosis and ClaimItem classes, but
 * adds a practitioner and a list of URL-keyed string extensions and has no invoices.
 */
namespace GALTATO.Fhir.Models.ShaPreauth
{
    public class PreauthViewModel
    {
        public string EntityGuid { get; set; }

        public DateTime DateCreated { get; set; }

        public PractitionerViewModel Practitioner { get; set; }

        public ClientViewModel Patient { get; set; }

        public List<Insurance> Insurance { get; set; }

        public FacilityViewModel Facility { get; set; }

        public List<Diagnosis> Diagnoses { get; set; }

        /// <summary>
        /// Each extension is a URL with a single string value; the list stays null until assigned.
        /// </summary>
        public List<PreAuthClaimExtension> ClaimExtensions { get; set; }

        public List<ClaimItem> Items { get; set; }

        public Hl7.Fhir.Model.ClaimUseCode Use { get; set; }

        public DateTime BillableDateStart { get; set; }

        public DateTime BillableDateEnd { get; set; }

        /// <summary>
        /// Like the claim total, stored as given rather than summed from Items.
        /// </summary>
        public decimal TotalAmount { get; set; }

        public Hl7.Fhir.Model.FinancialResourceStatusCodes Status { get; set; }

        public Enums.ClaimPriority Priority { get; set; }

        public string SubType { get; set; }
        
        public Enums.ClaimType Type { get; set; }
    }

    public class PreAuthClaimExtension
    {
        public string Url { get; set; }

        public string ValueString {  get; set; }
    }
}
