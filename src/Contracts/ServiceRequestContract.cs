namespace GALTATO.Fhir.Contracts
{
    /// <summary>
    /// An incoming referral as a ServiceRequest entry of FHIR JSON. Codes, dates and the period
    /// stay strings here; the converter parses them.
    /// </summary>
    public class ServiceRequestContract
    {
        public ServiceRequestResource Resource { get; set; }
    }

    public class ServiceRequestResource
    {
        public string Id { get; set; }
        public List<Identifier> Identifier { get; set; }
        public string Status { get; set; }
        public string Intent { get; set; }
        public string Priority { get; set; }
        public List<CodeableConcept> Category { get; set; }
        public List<CodeableConcept> ReasonCode { get; set; }
        public ResourceReference Subject { get; set; }
        public ResourceReference Requester { get; set; }
        public List<ResourceReference> Performer { get; set; }
        public Period OccurrencePeriod { get; set; }
        public string AuthoredOn { get; set; }
        public List<Annotation> Note { get; set; }
        public Meta Meta { get; set; }
    }

    public class Identifier
    {
        public string System { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Named as the SDK names it, since a class cannot hold a member called Reference itself.
    /// </summary>
    public class ResourceReference
    {
        public string Reference { get; set; }
        public string Type { get; set; }
        public string Display { get; set; }
    }

    public class Period
    {
        public string Start { get; set; }
        public string End { get; set; }
    }

    public class Annotation
    {
        public string Text { get; set; }
    }

    public class Meta
    {
        public string VersionId { get; set; }
        public string LastUpdated { get; set; }
    }
}
