/*
 * Runs each conversion job through FhirResourceConverter and checks the resulting FHIR SDK
 * resource field by field. Convert wraps raw JSON text in a Model with the chosen key, so every
 * job goes through the same ConvertData entry a caller uses, and each test casts the Resource
 * result to the type it expects. The bundle tests pin the entry order and check that the Claim's
 * references equal the FullUrl of earlier entries. The last test takes the other path, from
 * FHIR-shaped JSON through ServiceRequestContract to ConvertToServiceRequest.
 */
using GALTATO.Fhir.Functions;
using GALTATO.Fhir.Models;
using GALTATO.Fhir.Models.Enums;
using Hl7.Fhir.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceRequestContract = GALTATO.Fhir.Contracts.ServiceRequestContract;

namespace GALTATO.Fhir.Tests
{
    /// <summary>
    /// One test a job, each through FhirResourceConverter as a caller uses it.
    /// </summary>
    public class ConverterJobTests
    {
        /// <summary>
        /// ConverterErrorTests also uses this helper; if a job returns another resource type, the
        /// caller's cast throws InvalidCastException.
        /// </summary>
        internal static Resource Convert(ModelKey key, string json)
        {
            return FhirResourceConverter.ConvertData(new Model { ModelKey = key, Data = JToken.Parse(json) });
        }

        [Fact]
        public void PatientsGivesPatientWithFirstNextOfKinAndDeceasedOnlyWhenNotAlive()
        {
            // IsAlive is false and a DateOfDeath is given; of the two next-of-kin entries, only
            // the first has a Contact.
            var patient = (Patient)Convert(ModelKey.Patients, """
                {"ClientNumber": "CR1", "FirstName": "Jane", "LastName": "Doe", "Gender": "female",
                 "DateOfBirth": "1990-05-17T08:00:00", "IsAlive": false, "DateOfDeath": "2026-01-02",
                 "Contact": {"PrimaryPhone": "0711"},
                 "Residence": {"County": "Nairobi", "SubCounty": "Westlands", "Ward": "Parklands", "Address": "00100"},
                 "NextOfKins": [{"Name": "John", "Contact": {"PrimaryPhone": "0722"}}, {"Name": "Ann"}]}
                """);

            Assert.Equal("https://afyakenyaapi.health.go.ke/partners/registry/search/upi/", patient.Identifier[0].System);
            Assert.Equal("CR1", patient.Identifier[0].Value);
            Assert.Equal("Doe", patient.Name[0].Family);
            // The input gives only FirstName, yet Given is expected to hold two entries, the
            // second empty, so a change that drops empty name parts breaks this assertion.
            Assert.Equal(new[] { "Jane", "" }, patient.Name[0].Given);
            Assert.Equal(AdministrativeGender.Female, patient.Gender);
            // DateOfBirth carries a time, but BirthDate keeps only the date part.
            Assert.Equal("1990-05-17", patient.BirthDate);
            Assert.Equal("0711", patient.Telecom[0].Value);
            var address = patient.Address[0];
            // Country is "KE" although the input has no country; County, SubCounty, Ward and
            // Address land in State, District, City and PostalCode.
            Assert.Equal(("KE", "Nairobi", "Westlands", "Parklands", "00100"), (address.Country, address.State, address.District, address.City, address.PostalCode));
            // Two next-of-kin entries yield a single contact, the first, with its own phone rather
            // than the patient's.
            var contact = Assert.Single(patient.Contact);
            Assert.Equal("John", contact.Name.Given.Single());
            Assert.Equal("0722", contact.Telecom[0].Value);
            // When the patient is not alive, the Deceased choice holds a date-time value, not a
            // boolean.
            Assert.IsType<FhirDateTime>(patient.Deceased);

            // Minimal input with empty Contact and Residence objects; with IsAlive true, Deceased
            // must stay null.
            var alive = (Patient)Convert(ModelKey.Patients, """{"IsAlive": true, "Contact": {}, "Residence": {}}""");
            Assert.Null(alive.Deceased);
        }

        [Fact]
        public void EncountersGivesTheBuiltEncounter()
        {
            // The input is empty, so every asserted value here is fixed inside the Encounter job
            // rather than taken from data.
            var encounter = (Encounter)Convert(ModelKey.Encounters, "{}")!;

            Assert.Equal("IMP", encounter.Class.Code);
            Assert.Equal("Patient/123", encounter.Subject.Reference);
            Assert.Equal("I", encounter.Type[0].Coding[0].Code);
            Assert.Equal("2023-03-22T09:00:00-04:00", encounter.Period.Start);
        }

        [Fact]
        public void ServiceRequestsGivesReferralWithDefaultsUrlsAndAReasonCodePerReason()
        {
            // Two referral reasons are given, so ReasonCode is expected to have two elements.
            var request = (ServiceRequest)Convert(ModelKey.ServiceRequests, """
                {"ReferalGuid": "6f1c2a52-9a8e-4c55-9c5e-0e2f3b1a7d10", "ClientNumber": "CR1",
                 "Requestor": "12345", "Performer": "67890", "CategoryCode": "3457005", "CategoryName": "Referral",
                 "ReferralReasons": [{"Code": "R1", "Name": "Pain"}, {"Code": "R2", "Name": "Fever"}]}
                """);

            Assert.Equal("6f1c2a52-9a8e-4c55-9c5e-0e2f3b1a7d10", request.Identifier[0].Value);
            // Neither status nor intent is in the input, so Active and Order are the job's
            // defaults.
            Assert.Equal(RequestStatus.Active, request.Status);
            Assert.Equal(RequestIntent.Order, request.Intent);
            Assert.Equal("3457005", request.Category[0].Coding[0].Code);
            // Subject is the registry search base with ClientNumber appended, while Requester and
            // Performer use a second base with their codes appended; all three are compared as
            // absolute URLs.
            Assert.Equal("https://afyakenyaapi.health.go.ke/partners/registry/search/upi/CR1", request.Subject.Url.ToString());
            Assert.Equal("https://nhdd-api.health.go.ke/orgs/MOH-KENYA/sources/KMHFL/concepts/12345", request.Requester.Url.ToString());
            Assert.Equal("https://nhdd-api.health.go.ke/orgs/MOH-KENYA/sources/KMHFL/concepts/67890", request.Performer[0].Url.ToString());
            // One ReasonCode per ReferralReasons element, in input order: Code goes to the coding
            // and Name to the text, as the second reason's text shows.
            Assert.Equal(new[] { "R1", "R2" }, request.ReasonCode.Select(r => r.Coding[0].Code));
            Assert.Equal("Fever", request.ReasonCode[1].Text);
        }

        [Fact]
        public void ClaimBundleLinksItsEntriesAndCarriesTheSelectedCover()
        {
            // Of two insurance entries only the second is SelectedCover, and the facility type is
            // given as "Prov".
            var bundle = (Bundle)Convert(ModelKey.ClaimBundle, """
                {"EntityGuid": "C1", "Priority": "normal", "Type": "institutional", "Use": "Claim", "Status": "Active",
                 "Patient": {"ClientRegistryNumber": "SHA1", "Identifications": [{"IdentificationType": "nationalid", "IdentificationNumber": "123"}]},
                 "Insurance": [{"Sequence": 1}, {"Sequence": 2, "SelectedCover": true, "InsuranceCover": {"Status": "Active"}}],
                 "Facility": {"KmflCode": "F1", "Type": "Prov"},
                 "Items": [{"Sequence": 1, "Currency": "USD", "UnitPrice": 50, "TotalAmount": 100,
                            "Category": {"Coding": [{"Code": "cat"}]}, "ProductOrService": {"Coding": [{"Code": "svc"}]}}],
                 "Diagnoses": []}
                """);

            Assert.Equal(Bundle.BundleType.Message, bundle.Type);
            // The index lookups below depend on this order: Coverage at 0, Organization at 1,
            // Patient at 2, Claim at 3.
            Assert.Equal(new[] { "Coverage", "Organization", "Patient", "Claim" }, bundle.Entry.Select(e => e.Resource.TypeName));
            var claim = (Claim)bundle.Entry[3].Resource;
            // The coverage reference matches entry 0's FullUrl, and sequence 2 shows that the
            // selected cover is used, not the first entry.
            Assert.Equal(bundle.Entry[0].FullUrl, claim.Insurance[0].Coverage.Reference);
            Assert.Equal(2, claim.Insurance[0].Sequence);
            Assert.Equal(bundle.Entry[2].FullUrl, claim.Patient.Reference);
            // The currency string "USD" becomes the SDK currency enum on both Net and UnitPrice.
            Assert.Equal(Money.Currencies.USD, claim.Item[0].Net.Currency);
            Assert.Equal(Money.Currencies.USD, claim.Item[0].UnitPrice.Currency);
            // The Priority and Type strings pass through unchanged as codes of their code systems.
            Assert.Equal("normal", claim.Priority.Coding[0].Code);
            Assert.Equal("institutional", claim.Type.Coding[0].Code);
            // The identification type becomes the last segment of the identifier system URL.
            Assert.EndsWith("/identifier/nationalid", ((Patient)bundle.Entry[2].Resource).Identifier[0].System);
            // The organization type "Prov" is lower-cased to "prov" in the coding.
            Assert.Equal("prov", ((Organization)bundle.Entry[1].Resource).Type[0].Coding[0].Code);
        }

        [Fact]
        public void PreAuthBundlePutsPractitionerFirstAndCarriesExtensionsAndCareTeam()
        {
            // A pre-authorization with empty list fields and two claim extensions, so the bundle
            // must build with no qualifications, identifiers, items or diagnoses.
            var bundle = (Bundle)Convert(ModelKey.PreAuthBundle, """
                {"EntityGuid": "P1", "Priority": "stat", "Type": "professional", "Use": "Preauthorization",
                 "Practitioner": {"PractionerLicenseNo": "L9", "Name": "Dr A", "Qualification": [], "Identifiers": [], "TelecomViewModels": [], "Addresses": []},
                 "Patient": {"ClientRegistryNumber": "SHA1", "Identifications": []},
                 "Insurance": [{"Sequence": 1, "SelectedCover": true, "InsuranceCover": {}}],
                 "Facility": {"KmflCode": "F1"}, "Items": [], "Diagnoses": [],
                 "ClaimExtensions": [{"Url": "u1", "ValueString": "a"}, {"Url": "u2", "ValueString": "b"}]}
                """);

            // The Practitioner comes before the four entries a claim bundle has, which moves the
            // Claim to index 4.
            Assert.Equal(new[] { "Practitioner", "Coverage", "Organization", "Patient", "Claim" }, bundle.Entry.Select(e => e.Resource.TypeName));
            var claim = (Claim)bundle.Entry[4].Resource;
            // The care team's provider points at the Practitioner entry by its FullUrl.
            Assert.Equal(bundle.Entry[0].FullUrl, claim.CareTeam[0].Provider.Reference);
            Assert.Equal(bundle.Entry[1].FullUrl, claim.Insurance[0].Coverage.Reference);
            // Extensions keep their input order, and each ValueString becomes a FhirString value.
            Assert.Equal(new[] { "u1", "u2" }, claim.Extension.Select(e => e.Url));
            Assert.Equal("b", ((FhirString)claim.Extension[1].Value).Value);
        }

        [Fact]
        public void ConvertToServiceRequestParsesCodesAndKeepsFirstCodingOfEachCategory()
        {
            // FHIR JSON uses lower-camel names; Newtonsoft matches them to the contract's
            // PascalCase properties because its name matching ignores case.
            var contract = JsonConvert.DeserializeObject<ServiceRequestContract>("""
                {"resource": {"id": "sr1", "status": "active", "intent": "order", "priority": "urgent",
                 "category": [{"coding": [{"code": "a1"}, {"code": "a2"}], "text": "A"}, {"coding": [{"code": "b1"}]}],
                 "occurrencePeriod": {"start": "2026-01-02T08:00:00+03:00", "end": "2026-01-03"},
                 "performer": [{"reference": "Organization/1"}, {"reference": "Organization/2"}],
                 "note": [{"text": "n1"}, {"text": "n2"}],
                 "meta": {"versionId": "3", "lastUpdated": "2026-01-02T10:00:00+00:00"}}}
                """);

            var request = FhirResourceConverter.ConvertToServiceRequest(contract);

            Assert.Equal("sr1", request.Id);
            Assert.Equal((RequestStatus.Active, RequestIntent.Order, RequestPriority.Urgent), (request.Status, request.Intent, request.Priority));
            // Each category keeps only its first coding: a1 from the pair a1, a2, then b1; Single
            // also proves that exactly one coding is left.
            Assert.Equal(new[] { "a1", "b1" }, request.Category.Select(c => c.Coding.Single().Code));
            Assert.Equal("A", request.Category[0].Text);
            // Occurrence is a Period whose Start and End keep the input strings, including an End
            // given as a date only.
            var period = (Period)request.Occurrence;
            Assert.Equal(("2026-01-02T08:00:00+03:00", "2026-01-03"), (period.Start, period.End));
            Assert.Equal(new[] { "Organization/1", "Organization/2" }, request.Performer.Select(p => p.Reference));
            Assert.Equal(new[] { "n1", "n2" }, request.Note.Select(n => n.Text));
            Assert.Equal("3", request.Meta.VersionId);
            // The lastUpdated string is parsed into a DateTimeOffset with a zero offset.
            Assert.Equal(new DateTimeOffset(2026, 1, 2, 10, 0, 0, TimeSpan.Zero), request.Meta.LastUpdated);

            // Hyphenated codes must parse as well: on-hold maps to OnHold and original-order to
            // OriginalOrder.
            var hyphenated = FhirResourceConverter.ConvertToServiceRequest(JsonConvert.DeserializeObject<ServiceRequestContract>(
                """{"resource": {"status": "on-hold", "intent": "original-order", "priority": "routine"}}"""));
            Assert.Equal((RequestStatus.OnHold, RequestIntent.OriginalOrder), (hyphenated.Status, hyphenated.Intent));
        }
    }
}
