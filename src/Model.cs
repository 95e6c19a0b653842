/*
 * Pairs an enum key with an untyped JSON payload held as a JToken.
 */
using GALTATO.Fhir.Models.Enums;
using Newtonsoft.Json.Linq;
using System.Web;

namespace GALTATO.Fhir.Models
{
    public class Model
    {
        public ModelKey ModelKey { get; set; }
        public JToken Data { get; set; }
    }
}
