namespace GALTATO.Fhir.Models.Enums
{
    /// <summary>
    /// Lower-cased, these are the codes of HL7's organization-type code system.
    /// </summary>
    public enum OrganizationType
    {
        Prov,
        Dept,
        Team,
        Govt,
        Ins,
        Pay,
        Edu,
        Reli,
        Crs,
        Cg,
        Bus,
        Other
    }
}
