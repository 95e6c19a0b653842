/*
 * Plain data shapes for a claim: ClaimViewModel gathers a patient, facility, insurance entries,
 * line items, diagnoses and invoices, mixing local enums with FHIR code types from the Hl7.Fhir
 * library. The classes carry no behaviour, and each total is stored as given rather than derived.
 */
namespace GALTATO.Fhir.Models
{
    public class ClaimViewModel
    {
        public string EntityGuid { get; set; }
        public ClientViewModel Patient { get; set; }
        public DateTime DateCreated { get; set; }
        public Enums.ClaimPriority Priority { get; set; }
        public string SubType { get; set; }
        public DateTime BillableDateStart { get; set; }
        public DateTime BillableDateEnd { get; set; }
        public Enums.ClaimType Type { get; set; }
        public Hl7.Fhir.Model.ClaimUseCode Use { get; set; }
        public List<Insurance> Insurance { get; set; }
        public List<ClaimItem> Items { get; set; }
        public List<Invoice> Invoices { get; set; }
        public Hl7.Fhir.Model.FinancialResourceStatusCodes Status { get; set; }
        public List<Diagnosis> Diagnoses { get; set; }
        /// <summary>
        /// Held separately from the items' own TotalAmount values; nothing here sums them.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public FacilityViewModel Facility { get; set; }
    }

    public class Diagnosis
    {
        public int Sequence { get; set; }
        public string DiagnosisCode { get; set; }
        public string DiagnosisName { get; set; }
    }

    public class Invoice
    {
        public string Number { get; set; }
        public DateTime DateCreated { get; set; }
        public decimal TotalAmount { get; set; }
    }

    public class Insurance
    {
        public int Sequence { get; set; }
        /// <summary>
        /// Flags which of the listed covers applies; nothing here limits how many entries are
        /// flagged.
        /// </summary>
        public bool SelectedCover { get; set; }
        public CoverViewModel InsuranceCover { get; set; }
    }

    public class ClaimItem
    {
        public int Sequence { get; set; }
        public Contracts.CodeableConcept Category { get; set; }
        public Contracts.CodeableConcept ProductOrService { get; set; }
        public decimal Factor { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        /// <summary>
        /// Stored as given, not computed from Factor, Quantity and UnitPrice.
        /// </summary>
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// Defaults to the Kenyan shilling when the creator does not set a currency.
        /// </summary>
        public Hl7.Fhir.Model.Money.Currencies Currency { get; set; } = Hl7.Fhir.Model.Money.Currencies.KES;
        public DateTime ServiceDate { get; set; }
    }
}
