/*
 * Free-text location from county down to village, plus landmark and address; every part is a
 * string that stays null until set.
 */
namespace GALTATO.Fhir.Models
{
    public class ResidenceDto
    {
        public string County { get; set; }

        public string SubCounty { get; set; }

        public string Ward { get; set; }

        public string Village { get; set; }

        public string LandMark { get; set; }

        public string Address { get; set; }
    }
}
