/*
 * Next-of-kin details kept as free text, except contact, which reuses the client ContactDto shape.
 */
namespace GALTATO.Fhir.Models
{
    public class NextOfKinDto
    {
        public string Name { get; set; }
        public string Relationship { get; set; }
        public string ContactNature { get; set; }
        public string Residence { get; set; }
        public ContactDto Contact { get; set; }

    }
}
