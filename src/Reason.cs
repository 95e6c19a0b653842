/*
 * Code and name pair, exposed as public fields rather than properties.
 */
namespace GALTATO.Fhir.Models
{
    public class Reason
    {

        public string Code;
        public string Name;
    }
}
