namespace GALTATO.Fhir.Models.Enums
{
    /// <summary>
    /// Written as the code in http://terminology.hl7.org/CodeSystem/claim-type.
    /// </summary>
    public enum ClaimType
    {
        institutional,
        oral,
        pharmacy,
        professional,
        vision
    }
}
