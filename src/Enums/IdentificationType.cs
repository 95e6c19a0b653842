namespace GALTATO.Fhir.Models.Enums
{
    /// <summary>
    /// Written as the last segment of an identifier system URL, .../fhir/identifier/{name}.
    /// </summary>
    public enum IdentificationType
    {
        nationalid,
        birthcertificate,
        passport,
        alienid,
        refugeeid,
        shanumber
    }
}
