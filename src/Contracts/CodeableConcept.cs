namespace GALTATO.Fhir.Contracts
{
    /// <summary>
    /// A concept as FHIR JSON gives it: codings plus free text.
    /// </summary>
    public class CodeableConcept
    {
        public List<Coding> Coding { get; set; }
        public string Text { get; set; }
    }

    public class Coding
    {
        public string System { get; set; }
        public string Code { get; set; }
        public string Display { get; set; }
    }
}
