namespace GALTATO.Fhir.Models.Enums
{
    /// <summary>
    /// Written as the code in http://terminology.hl7.org/CodeSystem/processpriority, so the
    /// members are spelled as that code system's codes.
    /// </summary>
    public enum ClaimPriority
    {
        stat,
        normal,
        deferred
    }
}
