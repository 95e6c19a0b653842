/*
 * Insurance cover linking a member number and FHIR financial status to the beneficiary client.
 */
namespace GALTATO.Fhir.Models
{
    public class CoverViewModel
    {
        public string MemberNumber { get; set; }
        public Hl7.Fhir.Model.FinancialResourceStatusCodes Status { get; set; }
        public ClientViewModel Beneficiary { get; set; }
    }
}
