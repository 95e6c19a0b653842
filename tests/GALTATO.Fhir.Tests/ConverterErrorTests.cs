/*
 * Checks the converter's failure paths: an unknown key gives null, bundle jobs throw
 * ArgumentException messages with a fixed prefix, and the direct referral conversion throws its
 * status parse error without that prefix.
 */
using GALTATO.Fhir.Functions;
using GALTATO.Fhir.Models.Enums;
using Newtonsoft.Json;
using ServiceRequestContract = GALTATO.Fhir.Contracts.ServiceRequestContract;

namespace GALTATO.Fhir.Tests
{
    /// <summary>
    /// The error paths that the jobs rest on.
    /// </summary>
    public class ConverterErrorTests
    {
        [Fact]
        public void KeyWithNoCaseGivesNull()
        {
            // 99 matches no ModelKey member, so no job runs and null comes back instead of an
            // exception.
            Assert.Null(ConverterJobTests.Convert((ModelKey)99, "{}"));
        }

        [Fact]
        public void ClaimBundleWithNoSelectedCoverThrowsWrapped()
        {
            // Insurance has an entry, but none is marked SelectedCover.
            var error = Assert.Throws<ArgumentException>(() => ConverterJobTests.Convert(ModelKey.ClaimBundle,
                """{"Patient": {"ClientRegistryNumber": "SHA1"}, "Insurance": [{"Sequence": 1}]}"""));

            Assert.StartsWith("An error Occurred: ", error.Message);
        }

        [Fact]
        public void PreAuthBundleOfJsonNullThrowsInvalidClaim()
        {
            // The text "null" parses to a JSON null token, so the job has no claim to read.
            var error = Assert.Throws<ArgumentException>(() => ConverterJobTests.Convert(ModelKey.PreAuthBundle, "null"));

            Assert.Equal("An error Occurred: Invalid Claim", error.Message);
        }

        [Fact]
        public void IncomingReferralWithUnknownStatusThrowsTheParseErrorUnwrapped()
        {
            // "bogus" is not a ServiceRequest status code.
            var contract = JsonConvert.DeserializeObject<ServiceRequestContract>(
                """{"resource": {"status": "bogus", "intent": "order", "priority": "routine"}}""");

            var error = Assert.Throws<ArgumentException>(() => FhirResourceConverter.ConvertToServiceRequest(contract));

            Assert.DoesNotContain("An error", error.Message);
        }
    }
}
