/*
 * Turns application view models into HL7 FHIR resources, and in one method turns an incoming
 * service-request contract back into a FHIR ServiceRequest. ConvertData is the entry point: it
 * reads the model's ModelKey and hands the same model to one converter. Each converter
 * deserializes model.Data into its own view model type and builds the resource with object
 * initializers. The claim and preauthorization converters build message Bundles whose entries
 * point at each other through matching URL strings, so every place a Coverage, Organization,
 * Patient or Practitioner URL is assembled must stay in step. The converters reached from
 * ConvertData keep no shared state and rethrow any failure as ArgumentException;
 * ConvertToServiceRequest has no such wrapper.
 */
using System.Globalization;
using Hl7.Fhir.Model;
using ServiceRequestContract = GALTATO.Fhir.Contracts.ServiceRequestContract;
using GALTATO.Fhir.Models;
using GALTATO.Fhir.Models.Enums;
using Newtonsoft.Json;
using Task = Hl7.Fhir.Model.Task;

namespace GALTATO.Fhir.Functions
{
    /// <summary>
    /// Holds only static conversion methods and keeps no fields, so no call depends on an earlier
    /// one.
    /// </summary>
    public class FhirResourceConverter
    {
        /// <summary>
        /// Sends the model to the converter for its ModelKey and returns that converter's resource.
        /// A key without a case skips the switch and produces null, so null means there is no
        /// converter for that kind of model. A conversion that fails does not return null; it
        /// reaches the caller as an ArgumentException thrown by the converter.
        /// </summary>
        public static Resource? ConvertData(Models.Model model)
        {
            switch (model.ModelKey)
            {
                case ModelKey.Patients:
                    return ConvertPatientsData(model);
                case ModelKey.Encounters:
                    return ConvertEncounterData(model);

                // For this key the model data must deserialize as ServiceRequestVm. The
                // ServiceRequestContract read by ConvertToServiceRequest is a different type and
                // is never reached through this switch.
                case ModelKey.ServiceRequests:
                    return ConvertReferralToServiceRequestData(model);
                // Claim and preauthorization keys both produce a message Bundle. The
                // preauthorization bundle uses the same Coverage, Organization, Patient and Claim
                // layout, adds a Practitioner entry, and gives the Claim a care team and
                // extensions.
                case ModelKey.ClaimBundle:
                    return ConvertClaimBundleData(model);
                case ModelKey.PreAuthBundle:
                    return ConvertPreAuthBundleData(model);
            }

            // Reached only when no case above returned, which happens for any ModelKey outside the
            // five handled.
            return null;
        }

        /// <summary>
        /// Builds a message Bundle with four entries in this order: Coverage, Organization, Patient
        /// and Claim. The Claim entry points back at the other three by rebuilding their URLs from
        /// the client registry number and the facility code. Any change to how an entry's FullUrl
        /// is formed must therefore be repeated in the Claim's Patient, Insurance.Coverage and
        /// Provider references. The whole construction sits in one try block, so a missing nested
        /// object anywhere in the view model aborts the whole bundle; no entry is silently left
        /// out.
        /// </summary>
        private static Bundle? ConvertClaimBundleData(Models.Model model)
        {
            // Declared outside the try so it can be returned after it. The catch always throws, so
            // this null starting value is never what the method returns.
            Bundle? bundle = null;
            try
            {
                // If ToObject yields null, the first member access on claim throws
                // NullReferenceException. The catch below turns that into an ArgumentException.
                var claim = model.Data.ToObject<ClaimViewModel>();

                // Timestamp takes the current UTC time, so converting the same claim twice gives
                // bundles that differ in this field.
                bundle = new Bundle
                {
                    Meta = new Meta() { Profile = new[] { "https://uat-mis.example/fhir/StructureDefinition/bundle|1.0.0" } },
                    Timestamp = DateTime.UtcNow,
                    Type = Bundle.BundleType.Message,
                    Entry = new List<Bundle.EntryComponent>
                    {
                        #region Coverage
                        new Bundle.EntryComponent
                        {
                            // The coverage key is the client registry number plus a fixed suffix.
                            // For a registry number CR001 the FullUrl ends in
                            // Coverage/CR001-sha-coverage. The Claim's Insurance reference further
                            // down builds the same string, and the Coverage resource itself gets
                            // no Id.
                            FullUrl = "https://uat-mis.example/fhir/Coverage/" + claim.Patient.ClientRegistryNumber + "-sha-coverage",
                            Resource = new Coverage
                            {
                                Extension = new List<Extension>
                                {
                                    new Extension
                                    {
                                        // Both scheme extensions carry constant strings, so every
                                        // Coverage entry built here reports the same scheme
                                        // whatever insurance data the claim holds.
                                        Url = "https://uat-mis.example/fhir/StructureDefinition/schemeCategoryCode", Value = new FhirString("CAT-SHA-001")
                                    },
                                    new Extension
                                    {
                                        Url = "https://uat-mis.example/fhir/StructureDefinition/schemeCategoryName", Value = new FhirString("SOCIAL HEALTH AUTHORITY")
                                    },
                                },
                                Identifier = new List<Identifier>
                                {
                                    new Identifier()
                                    {
                                        // The identifier value repeats the FullUrl suffix. The
                                        // Status after it comes from the first insurance entry
                                        // flagged SelectedCover. The null-forgiving operator only
                                        // quiets the compiler, so a claim with no selected cover
                                        // throws NullReferenceException there and the conversion
                                        // fails. The beneficiary uses a relative Patient
                                        // reference, while the Claim's patient reference is an
                                        // absolute URL.
                                        Use = Identifier.IdentifierUse.Official,
                                        Value =  claim.Patient.ClientRegistryNumber + "-sha-coverage",
                                    }
                                },
                                Status = claim.Insurance.FirstOrDefault(x => x.SelectedCover)!.InsuranceCover.Status,
                                Beneficiary = new ResourceReference
                                {
                                    Reference = $"Patient/{claim.Patient.ClientRegistryNumber}",
                                    Type = "Patient"
                                }
                            }
                        },
                        #endregion

                        #region Organization
                        new Bundle.EntryComponent
                        {
                            FullUrl = $"https://uat-mis.example/fhir/Organization/" + claim.Facility.KmflCode,
                            Resource = new Organization
                            {
                                Id =claim.Facility.KmflCode,
                                Meta = new Meta() { Profile = new[] { "https://uat-mis.example/fhir/StructureDefinition/provider-organization|1.0.0" } },
                                Name = claim.Facility.Name,
                                Extension = new List<Extension>
                                {
                                    new Extension
                                        {
                                            // Facility.Level fills both the code and the display
                                            // of one coding, so the same text appears twice. A
                                            // null level gives a coding with neither value.
                                            Url = "https://uat-mis.example/fhir/StructureDefinition/facility-level",
                                            Value = new CodeableConcept
                                            {
                                                Coding = new List<Coding>
                                                {
                                                    new Coding
                                                    {
                                                        System =
                                                            "https://uat-mis.example/fhir/StructureDefinition/facility-level",
                                                        Code = claim.Facility.Level,
                                                        Display = claim.Facility.Level
                                                    }
                                                }
                                            }
                                        },
                                },
                                Identifier = new List<Identifier>
                                {
                                    new Identifier()
                                    {
                                        // The facility code is used three times in this entry: as
                                        // the resource Id, as the end of the FullUrl and as this
                                        // official identifier. The Claim's Provider reference
                                        // repeats it. An empty code would leave the FullUrl ending
                                        // in Organization/.
                                        Use = Identifier.IdentifierUse.Official,
                                        Value = claim.Facility.KmflCode,
                                        Type = new CodeableConcept
                                        {
                                            Coding = new List<Coding>
                                            {
                                                new Coding
                                                {
                                                    // This identifier type uses the fr-code coding. The
                                                    // Claim's Provider identifier below uses the same
                                                    // code under a different code system string. The
                                                    // preauthorization converter uses mfl-code in both
                                                    // of its places.
                                                    Display = "Code",
                                                    Code = "fr-code",
                                                    System = "https://uat-mis.example/fhir/terminology/CodeSystem/facility-identifier-types"
                                                }
                                            }
                                        }
                                    }
                                },
                                Active = claim.Facility.IsActive,
                                Type = new List<CodeableConcept>
                                {
                                    new CodeableConcept
                                    {
                                        // The organization holds exactly one type concept with one
                                        // coding, built from Facility.Type.
                                        Coding = new List<Coding>
                                        {
                                            new Coding
                                            {
                                                // The code is Facility.Type rendered with ToString
                                                // and lower-cased under the current culture, so a
                                                // value printing as Hospital is sent as hospital.
                                                // Renaming the source values changes the codes sent.
                                                System = "https://ts.kenya-hie.health/fhir/terminology/CodeSystem/organization-type",
                                                Code = claim.Facility.Type.ToString().ToLower(),
                                            }
                                        }
                                    }
                                }
                            }
                        },

                        #endregion

                        #region Patient
                        new Bundle.EntryComponent
                        {
                            FullUrl = $"https://uat-mis.example/fhir/Patient/"+ claim.Patient.ClientRegistryNumber,
                            Resource = new Patient
                            {
                                Meta = new Meta() { Profile = new[] { "https://mis.example/fhir/StructureDefinition/patient%7C1.0.0" } },
                                Identifier = claim.Patient.Identifications.Select(x => new Identifier
                                {
                                    Use = Identifier.IdentifierUse.Official,
                                    System = $"https://uat-mis.example/fhir/identifier/{x.IdentificationType}",
                                    Value = x.IdentificationNumber
                                }).ToList(),
                                Name = new List<HumanName>
                                {
                                    new HumanName
                                    {
                                        // The identifiers above map one to one from
                                        // Identifications, and each system string ends in that
                                        // entry's IdentificationType. Text joins first, middle and
                                        // last name with single spaces and no trimming, so first
                                        // name A, empty middle name and last name C give "A  C"
                                        // with two spaces. Given always holds two entries, the
                                        // second possibly null. BirthDate keeps only the date
                                        // part, and Id equals the registry number that ends the
                                        // FullUrl.
                                        Text = $"{claim.Patient.FirstName} {claim.Patient.MiddleName} {claim.Patient.LastName}",
                                        Family = claim.Patient.LastName,
                                        Given = new [] { claim.Patient.FirstName, claim.Patient.MiddleName }
                                    }
                                },
                                Gender =  claim.Patient.Gender,
                                BirthDate =  claim.Patient.DateOfBirth.ToString("yyyy-MM-dd"),
                                Id = claim.Patient.ClientRegistryNumber
                            }
                        },
                        #endregion

                        #region Claim
                        new Bundle.EntryComponent
                        {
                            FullUrl = $"https://uat-mis.example/fhir/Claim/" + claim.EntityGuid,
                            Resource = new Claim
                            {
                                Patient = new ResourceReference
                                {
                                    Reference = $"https://uat-mis.example/fhir/Patient/"+claim.Patient.ClientRegistryNumber,
                                    Identifier = new Identifier {
                                        Value = claim.Patient.ClientRegistryNumber,
                                        Use = Identifier.IdentifierUse.Official,
                                        System = "https://uat-mis.example/fhir/identifier/shanumber",
                                    },
                                    Type = "Patient"
                                },
                                Priority = new CodeableConcept
                                {
                                    Coding = new List<Coding>
                                    {
                                        new Coding
                                        {
                                            // Priority is sent as the ToString text of the view
                                            // model value with no case change, so that text must
                                            // match the code system's codes as written.
                                            System = "http://terminology.hl7.org/CodeSystem/processpriority",
                                            Code = claim.Priority.ToString()
                                        }
                                    }
                                },
                                Created = claim.DateCreated.ToString("yyyy-MM-dd"),
                                Id = claim.EntityGuid,
                                SubType = new CodeableConcept
                                {
                                    Coding = new List<Coding>
                                    {
                                        new Coding
                                        {
                                            // Created above keeps only the date part of
                                            // DateCreated. SubType is copied as given, unlike
                                            // Priority and Type, which pass through ToString.
                                            System = "http://terminology.hl7.org/CodeSystem/ex-claimsubtype",
                                            Code = claim.SubType
                                        }
                                    }
                                },
                                Identifier = new List<Identifier>
                                {
                                    new Identifier
                                    {
                                        // EntityGuid is used as the Claim's Id, its FullUrl suffix
                                        // and this identifier value, so one value identifies the
                                        // claim in three places. The billable period below also
                                        // keeps dates only, so a start and end on the same day
                                        // give equal strings.
                                        Value = claim.EntityGuid, System = "https://uat-mis.example/fhir/claim"
                                    }
                                },
                                BillablePeriod = new Period
                                {
                                    Start = claim.BillableDateStart.ToString("yyyy-MM-dd"),
                                    End = claim.BillableDateEnd.ToString("yyyy-MM-dd"),
                                },
                                Type = new CodeableConcept
                                {
                                    Coding = new List<Coding>
                                    {
                                        new Coding
                                        {
                                            // Type goes through ToString like Priority. Use and
                                            // Status below are assigned without conversion.
                                            System =  "http://terminology.hl7.org/CodeSystem/claim-type",
                                            Code = claim.Type.ToString()
                                        }
                                    }
                                },
                                Use = claim.Use,
                                Insurance = new List<Claim.InsuranceComponent>()
                                {
                                    new Claim.InsuranceComponent
                                    {
                                        // Only the selected cover's Sequence is carried, and Focal
                                        // is fixed to true, so the claim lists exactly one
                                        // insurance. The Coverage entry has already made the same
                                        // lookup and thrown if it found nothing, so a cover is
                                        // always found when this line runs. In the Item list that
                                        // follows, each view model item becomes one ItemComponent.
                                        // Net is copied from TotalAmount, not computed from
                                        // quantity, unit price and factor. Each category and
                                        // product coding gets a fixed system and keeps only its
                                        // code and display.
                                        Sequence = claim.Insurance.FirstOrDefault(i=>i.SelectedCover)!.Sequence,
                                        Focal = true,
                                        Coverage = new ResourceReference
                                        {
                                            Reference = $"https://uat-mis.example/fhir/Coverage/{claim.Patient.ClientRegistryNumber}"+"-sha-coverage",
                                        }
                                    }
                                },
                                Item = claim.Items.Select(i => new Claim.ItemComponent
                                {
                                    Factor = i.Factor,
                                    Net = new Money { Value = i.TotalAmount, Currency = i.Currency },
                                    Sequence = i.Sequence,
                                    Category =  new CodeableConcept {
                                        Coding = i.Category.Coding.Select(c => new Coding
                                                {
                                                    System = "https://uat-mis.example/fhir/CodeSystem/category-codes",
                                                    Code = c.Code,
                                                    Display = c.Display
                                                }).ToList()
                                    },
                                    ProductOrService = new CodeableConcept
                                    {
                                        Coding = i.ProductOrService.Coding.Select(c => new Coding
                                        {
                                            System = "https://uat-mis.example/fhir/CodeSystem/intervention-codes",
                                            Code = c.Code,
                                            Display = c.Display
                                        }).ToList(),
                                    },
                                    Serviced = new FhirDateTime(i.ServiceDate),
                                    Quantity = new Quantity { Value = i.Quantity },
                                    UnitPrice = new Money { Currency = i.Currency, Value = i.UnitPrice },
                                }).ToList(),
                                Status = claim.Status,
                                Diagnosis = claim.Diagnoses.Select(d => new Claim.DiagnosisComponent
                                {
                                    Sequence = d.Sequence,
                                    Diagnosis = new CodeableConcept
                                    {
                                        Coding = new List<Coding>
                                        {
                                            new Coding
                                            {
                                                // Each diagnosis becomes one coding under a fixed
                                                // system and keeps the view model's Sequence. Total
                                                // after it always uses the KES currency member,
                                                // whatever Currency the items carry, and TotalAmount
                                                // is copied, not summed from the items.
                                                System = "https://uat-mis.example/fhir/terminology/CodeSystem/icd-11",
                                                Code = d.DiagnosisCode,
                                                Display = d.DiagnosisName,
                                            }
                                        }
                                    }
                                }).ToList(),
                                Total = new Money { Value = claim.TotalAmount, Currency = Money.Currencies.KES },
                                Provider = new ResourceReference
                                {
                                    Reference = $@"https://uat-mis.example/fhir/Organization/" + claim.Facility.KmflCode,
                                    Type = "Organization",
                                    Identifier = new Identifier()
                                    {
                                        Use = Identifier.IdentifierUse.Official,
                                        Value = claim.Facility.KmflCode,
                                        System = "https://fr.kenya-hie.health/api/v4/Organization",
                                        Type = new CodeableConcept
                                        {
                                            Coding = new List<Coding>
                                            {
                                                new Coding
                                                {
                                                    // Provider points at the Organization entry with the
                                                    // same URL text as its FullUrl. Its identifier
                                                    // repeats the facility code with an fr-code type
                                                    // coding.
                                                    Display = "Code",
                                                    Code = "fr-code",
                                                    System = "https://ts.kenya-hie.health/Codesystem/facility-identifier-types"
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                };
            }
            catch (Exception ex)
            {
                // Any failure, including the NullReferenceException from a missing nested object,
                // becomes an ArgumentException whose message is the fixed prefix plus the original
                // message. The original exception is not passed as InnerException, so its type and
                // stack trace do not reach the caller.
                throw new ArgumentException("An error Occurred: " + ex.Message);
            }

            // Never null here, because reaching this line means the initializer finished.
            return bundle;
        }
        /// <summary>
        /// Builds the preauthorization message Bundle: the claim converter's layout with a
        /// Practitioner entry placed first, five entries in all. The Claim also carries extensions
        /// copied from ClaimExtensions and a one-member care team. That care team points to the
        /// Practitioner entry by license number, so the Practitioner FullUrl and the care team
        /// reference must be built from the same value.
        /// </summary>
        private static Bundle? ConvertPreAuthBundleData(Models.Model model)
        {
            Bundle? bundle = null;
            try
            {
                // A null deserialization result throws here. The catch below rewraps it, so the
                // caller sees the message "An error Occurred: Invalid Claim".
                var preauth = model.Data.ToObject<Models.ShaPreauth.PreauthViewModel>() ?? throw new ArgumentException("Invalid Claim");

                // Timestamp and message type are set as in the claim bundle. The entries are
                // created in list order, so the Coverage lookup of the selected cover runs before
                // the Claim's.
                bundle = new Bundle
                {
                    Meta = new Meta() { Profile = new[] { "https://uat-mis.example/fhir/StructureDefinition/bundle|1.0.0" } },
                    Timestamp = DateTime.UtcNow,
                    Type = Bundle.BundleType.Message,
                    Entry = new List<Bundle.EntryComponent>
                    {
                        #region Practitioner
                        new Bundle.EntryComponent
                        {
                            // The practitioner is keyed by license number. That value forms this
                            // FullUrl, the resource Id and the care team reference near the end of
                            // the Claim.
                            FullUrl = $"https://uat-mis.example/fhir/Practitioner/{preauth.Practitioner.PractionerLicenseNo}",
                            Resource = new Practitioner
                            {
                                Id = preauth.Practitioner.PractionerLicenseNo,
                                Meta = new Meta() { Profile = new[] { "https://uat-mis.example/fhir/StructureDefinition/practitioner|1.0.0" } },
                                Name = new List<HumanName>
                                {
                                    new HumanName
                                    {
                                        // Only the free-text name is set. The lists after it map
                                        // one to one from the view model. A null identifier Value
                                        // becomes an empty string. Each qualification becomes a
                                        // text-only code. Telecom Type is assigned straight to the
                                        // contact system. Each address keeps only its text. A null
                                        // collection among them makes Select throw, which fails
                                        // the whole bundle.
                                        Text = preauth.Practitioner.Name,
                                    }
                                },
                                Identifier = preauth.Practitioner.Identifiers.Select(identifier => new Identifier
                                {
                                    Use = Identifier.IdentifierUse.Official,
                                    Value = identifier.Value??"",
                                }).ToList(),
                                Active = preauth.Practitioner.Active,
                                Qualification = preauth.Practitioner.Qualification.Select(qualification => new Practitioner.QualificationComponent
                                {
                                    Code = new CodeableConcept
                                    {
                                        Text = qualification.Qualification,
                                    }
                                }).ToList(),
                                Telecom = preauth.Practitioner.TelecomViewModels.Select(telecom => new ContactPoint
                                {
                                    System = telecom.Type,
                                    Value = telecom.Value
                                }).ToList(),
                                Address = preauth.Practitioner.Addresses.Select(address => new Address
                                {
                                    Text = address.Address,
                                }).ToList()
                            }
                        },
                        #endregion
                        
                        #region Coverage
                        new Bundle.EntryComponent
                        {
                            FullUrl = $"https://uat-mis.example/fhir/Coverage/" + preauth.Patient.ClientRegistryNumber + "-sha-coverage",
                            Resource = new Coverage
                            {
                                Extension = new List<Extension>
                                {
                                    new Extension
                                    {
                                        // These are the same constant scheme extensions as in the
                                        // claim bundle.
                                        Url = "https://uat-mis.example/fhir/StructureDefinition/schemeCategoryCode", Value = new FhirString("CAT-SHA-001")
                                    },
                                    new Extension
                                    {
                                        Url = "https://uat-mis.example/fhir/StructureDefinition/schemeCategoryName", Value = new FhirString("SOCIAL HEALTH AUTHORITY")
                                    },
                                },
                                Identifier = new List<Identifier>
                                {
                                    new Identifier()
                                    {
                                        // The identifier value is the registry number plus the
                                        // coverage suffix, matching the FullUrl and the Claim's
                                        // Insurance reference. The Status after it throws when no
                                        // insurance entry is flagged SelectedCover. Unlike the
                                        // claim bundle, the beneficiary here is an absolute
                                        // Patient URL equal to the Patient entry's FullUrl.
                                        Use = Identifier.IdentifierUse.Official,
                                        Value =  preauth.Patient.ClientRegistryNumber + "-sha-coverage",
                                    }
                                },
                                Status = preauth.Insurance.FirstOrDefault(x => x.SelectedCover)!.InsuranceCover.Status,
                                Beneficiary = new ResourceReference
                                {
                                    Reference = $"https://uat-mis.example/fhir/Patient/{preauth.Patient.ClientRegistryNumber}",
                                    Type = "Patient"
                                }
                            }
                        },
                        #endregion

                        #region Organization
                        new Bundle.EntryComponent
                        {
                            FullUrl = $"https://uat-mis.example/fhir/Organization/" + preauth.Facility.KmflCode,
                            Resource = new Organization
                            {
                                Id =preauth.Facility.KmflCode,
                                Meta = new Meta() { Profile = new[] { "https://uat-mis.example/fhir/StructureDefinition/provider-organization|1.0.0" } },
                                Name = preauth.Facility.Name,
                                Extension = new List<Extension>
                                {
                                    new Extension
                                    {
                                        // As in the claim bundle, the facility level fills both
                                        // the code and the display of one coding.
                                        Url = "https://uat-mis.example/fhir/StructureDefinition/facility-level",
                                        Value = new CodeableConcept
                                        {
                                            Coding = new List<Coding>
                                            {
                                                new Coding
                                                {
                                                    System =
                                                        "https://uat-mis.example/fhir/StructureDefinition/facility-level",
                                                    Code = preauth.Facility.Level,
                                                    Display = preauth.Facility.Level
                                                }
                                            }
                                        }
                                    },
                                },
                                Identifier = new List<Identifier>
                                {
                                    new Identifier()
                                    {
                                        // The facility code again serves as the Id, the FullUrl
                                        // suffix and this official identifier.
                                        Use = Identifier.IdentifierUse.Official,
                                        Value = preauth.Facility.KmflCode,
                                        Type = new CodeableConcept
                                        {
                                            Coding = new List<Coding>
                                            {
                                                new Coding
                                                {
                                                    // This converter types the facility identifier as
                                                    // mfl-code. It uses the same code system string as
                                                    // the Claim's Provider identifier further down, so
                                                    // the two identifiers in this bundle agree.
                                                    Display = "MFL Code",
                                                    Code = "mfl-code",
                                                    System = "https://ts.kenya-hie.health/Codesystem/facility-identifier-types"
                                                }
                                            }
                                        }
                                    }
                                },
                                Active = preauth.Facility.IsActive,
                                Type = new List<CodeableConcept>
                                {
                                    new CodeableConcept
                                    {
                                        Coding = new List<Coding>
                                        {
                                            new Coding
                                            {
                                                // The type code is the lower-cased text of
                                                // Facility.Type, as in the claim bundle, but under a
                                                // different code system string.
                                                System = "https://uat-mis.example/fhir/terminology/CodeSystem/organization-type",
                                                Code = preauth.Facility.Type.ToString().ToLower(),
                                            }
                                        }
                                    }
                                }
                            }
                        },

                        #endregion

                        #region Patient
                        new Bundle.EntryComponent
                        {
                            FullUrl = $"https://uat-mis.example/fhir/Patient/{preauth.Patient.ClientRegistryNumber}",
                            Resource = new Patient
                            {
                                Meta = new Meta() { Profile = new[] { "https://uat-mis.example/fhir/StructureDefinition/patient|1.0.0" } },
                                Identifier = preauth.Patient.Identifications.Select(x => new Identifier
                                {
                                    Use = Identifier.IdentifierUse.Official,
                                    System = $"https://uat-mis.example/fhir/identifier/{x.IdentificationType}",
                                    Value = x.IdentificationNumber
                                }).ToList(),
                                Name = new List<HumanName>
                                {
                                    new HumanName
                                    {
                                        // The name has the same layout as in the claim bundle. An
                                        // empty middle name leaves a double space in Text, and
                                        // Given always holds two entries. Identifiers above map
                                        // one to one from Identifications.
                                        Text = $"{preauth.Patient.FirstName} {preauth.Patient.MiddleName} {preauth.Patient.LastName}",
                                        Family = preauth.Patient.LastName,
                                        Given = new [] { preauth.Patient.FirstName, preauth.Patient.MiddleName }
                                    }
                                },
                                Gender =  preauth.Patient.Gender,
                                BirthDate =  preauth.Patient.DateOfBirth.ToString("yyyy-MM-dd"),
                                Id = preauth.Patient.ClientRegistryNumber
                            }
                        },
                        #endregion

                        #region Claim
                        new Bundle.EntryComponent
                        {
                            FullUrl = $"https://uat-mis.example/fhir/Claim/" + preauth.EntityGuid,
                            Resource = new Claim
                            {
                                Patient = new ResourceReference
                                {
                                    Reference = $"https://uat-mis.example/fhir/Patient/"+preauth.Patient.ClientRegistryNumber,
                                    Identifier = new Identifier {
                                        Value = preauth.Patient.ClientRegistryNumber,
                                        Use = Identifier.IdentifierUse.Official,
                                        System = "https://uat-mis.example/fhir/identifier/shanumber",
                                    },
                                    Type = "Patient"
                                },
                                Priority = new CodeableConcept
                                {
                                    Coding = new List<Coding>
                                    {
                                        new Coding
                                        {
                                            // Priority and Type are sent as ToString text.
                                            // SubType, Use and Status pass through unchanged.
                                            System = "http://terminology.hl7.org/CodeSystem/processpriority",
                                            Code = preauth.Priority.ToString()
                                        }
                                    }
                                },
                                Created = preauth.DateCreated.ToString("yyyy-MM-dd"),
                                Id = preauth.EntityGuid,
                                SubType = new CodeableConcept
                                {
                                    Coding = new List<Coding>
                                    {
                                        new Coding
                                        {
                                            System = "http://terminology.hl7.org/CodeSystem/ex-claimsubtype",
                                            Code = preauth.SubType
                                        }
                                    }
                                },
                                Identifier = new List<Identifier>
                                {
                                    new Identifier
                                    {
                                        // EntityGuid is the claim's Id, this identifier value and
                                        // the end of its FullUrl.
                                        Value = preauth.EntityGuid, System = "https://uat-mis.example/fhir/claim"
                                    }
                                },
                                BillablePeriod = new Period
                                {
                                    Start = preauth.BillableDateStart.ToString("yyyy-MM-dd"),
                                    End = preauth.BillableDateEnd.ToString("yyyy-MM-dd"),
                                },
                                Type = new CodeableConcept
                                {
                                    Coding = new List<Coding>
                                    {
                                        new Coding
                                        {
                                            // Created and the billable period above are cut to
                                            // yyyy-MM-dd, so any time of day in the view model is
                                            // dropped.
                                            System =  "http://terminology.hl7.org/CodeSystem/claim-type",
                                            Code = preauth.Type.ToString()
                                        }
                                    }
                                },
                                Use = preauth.Use,
                                Insurance = new List<Claim.InsuranceComponent>()
                                {
                                    new Claim.InsuranceComponent
                                    {
                                        // The null-conditional access would leave Sequence null if
                                        // no cover were selected. In that case, though, the
                                        // Coverage entry built earlier in the list has already
                                        // thrown, so a value is present whenever this line runs.
                                        Sequence = preauth.Insurance.FirstOrDefault(i=>i.SelectedCover)?.Sequence,
                                        Focal = true,
                                        Coverage = new ResourceReference
                                        {
                                            Reference = $"https://uat-mis.example/fhir/Coverage/{preauth.Patient.ClientRegistryNumber}"+"-sha-coverage",
                                        }
                                    }
                                },
                                Item = preauth.Items.Select(i => new Claim.ItemComponent
                                {
                                    Factor = i.Factor,
                                    Net = new Money { Value = i.TotalAmount, Currency = i.Currency },
                                    Sequence = i.Sequence,
                                    Category =  new CodeableConcept {
                                        Coding = i.Category.Coding.Select(c => new Coding
                                                {
                                                    System = "https://uat-mis.example/fhir/CodeSystem/category-codes",
                                                    Code = c.Code,
                                                    Display = c.Display
                                                }).ToList()
                                    },
                                    ProductOrService = new CodeableConcept
                                    {
                                        Coding = i.ProductOrService.Coding.Select(c => new Coding
                                        {
                                            System = "https://uat-mis.example/fhir/CodeSystem/intervention-codes",
                                            Code = c.Code,
                                            Display = c.Display
                                        }).ToList(),
                                    },
                                    Serviced = new FhirDateTime(i.ServiceDate),
                                    Quantity = new Quantity { Value = i.Quantity },
                                    UnitPrice = new Money { Currency = i.Currency, Value = i.UnitPrice },
                                }).ToList(),
                                Extension = preauth.ClaimExtensions.Select(i=>new Extension
                                {
                                    Value = new FhirString(i.ValueString),
                                    Url = i.Url
                                }).ToList(),
                                CareTeam = new List<Claim.CareTeamComponent>()
                                {
                                    new Claim.CareTeamComponent
                                    {
                                        // The care team always has one member at sequence 1, the
                                        // bundle's practitioner. The name is repeated as Display.
                                        // The claim extensions above become FhirString values, one
                                        // per ClaimExtensions entry, each with its URL taken from
                                        // the view model.
                                        Sequence = 1,
                                        Provider = new ResourceReference
                                        {
                                            Reference = $"https://uat-mis.example/fhir/Practitioner/{preauth.Practitioner.PractionerLicenseNo}",
                                            Type = "Practitioner",
                                            Display = preauth.Practitioner.Name
                                        }
                                    }
                                },
                                Status = preauth.Status,
                                Diagnosis = preauth.Diagnoses.Select(d => new Claim.DiagnosisComponent
                                {
                                    Sequence = d.Sequence,
                                    Diagnosis = new CodeableConcept
                                    {
                                        Coding = new List<Coding>
                                        {
                                            new Coding
                                            {
                                                // Diagnoses map as in the claim bundle, each with
                                                // one coding under a fixed system and its own
                                                // Sequence.
                                                System = "https://uat-mis.example/fhir/terminology/CodeSystem/icd-11",
                                                Code = d.DiagnosisCode,
                                                Display = d.DiagnosisName,
                                            }
                                        }
                                    }
                                }).ToList(),
                                Total = new Money { Value = preauth.TotalAmount, Currency = Money.Currencies.KES },
                                Provider = new ResourceReference
                                {
                                    Reference = $@"https://uat-mis.example/fhir/Organization/" + preauth.Facility.KmflCode,
                                    Type = "Organization",
                                    Identifier = new Identifier()
                                    {
                                        Use = Identifier.IdentifierUse.Official,
                                        Value = preauth.Facility.KmflCode,
                                        Type = new CodeableConcept
                                        {
                                            Coding = new List<Coding>
                                            {
                                                new Coding
                                                {
                                                    // The Provider identifier carries the same mfl-code
                                                    // type as the Organization entry's identifier.
                                                    // Unlike the claim bundle, it sets no System.
                                                    Display = "MFL Code",
                                                    Code = "mfl-code",
                                                    System = "https://ts.kenya-hie.health/Codesystem/facility-identifier-types"
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                };
            }
            catch (Exception ex)
            {
                // This wrapping matches the claim converter's, so the "Invalid Claim" exception
                // thrown above also arrives with the prefix and without its original stack trace.
                throw new ArgumentException("An error Occurred: " + ex.Message);
            }

            return bundle;
        }

        /// <summary>
        /// Maps a ClientViewModel to a bare FHIR Patient, not a Bundle. The patient gets one
        /// identifier, one name, one phone contact point, one address and one next-of-kin contact.
        /// Deceased is added only for patients not marked alive.
        /// </summary>
        public static Resource? ConvertPatientsData(Models.Model model)
        {
            try
            {
                // If deserialization yields null, the null-conditional accesses let the
                // initializer run until patient.Gender throws NullReferenceException. The catch
                // then converts that exception.
                var patient = model.Data.ToObject<ClientViewModel>();

                // Create a FHIR Patient object
                var fhirPatient = new Patient
                {
                    Identifier = new List<Identifier>()
                    {
                        new Identifier("https://afyakenyaapi.health.go.ke/partners/registry/search/upi/", patient?.ClientNumber)
                    },
                    Name = new List<HumanName>()
                    {
                        new HumanName()
                        {
                            // A missing first or middle name is replaced by an empty string, so
                            // Given always has two entries. Family can stay null.
                            Family = patient?.LastName,
                            Given = new List<string>() {patient?.FirstName ?? "", patient?.MiddleName ?? ""}
                        }
                    },
                    Gender = patient.Gender,
                    BirthDate = patient?.DateOfBirth.ToString("yyyy-MM-dd"),
                    Active = !patient.IsDeleted,
                    Telecom = new List<ContactPoint>()
                    {
                        new ContactPoint()
                        {
                            // The single telecom entry is always a phone contact point holding
                            // Contact.PrimaryPhone, even when that number is null. Active above is
                            // simply the inverse of IsDeleted.
                            System = ContactPoint.ContactPointSystem.Phone,
                            Value = patient.Contact.PrimaryPhone,
                        }
                    },
                    Address = new List<Address>()
                    {
                        new Address()
                        {
                            // Residence fields map onto the address: County to State, SubCounty to
                            // District, Ward to City, and the free-text Residence.Address to
                            // PostalCode. Country comes from the patient itself. A null Residence
                            // or Contact throws and fails the conversion.
                            Country = patient.Country,
                            State = patient.Residence.County,
                            District = patient.Residence.SubCounty,
                            City = patient.Residence.Ward,
                            PostalCode = patient.Residence.Address
                        }
                    },
                    MaritalStatus = new CodeableConcept()
                    {
                        Text = patient.MaritalStatus
                    },
                    Contact = new List<Patient.ContactComponent>()
                    {
                        new Patient.ContactComponent
                        {
                            // Only the first next of kin is exported. An empty NextOfKins list
                            // still yields a contact component, with null relationship text,
                            // address and phone and an empty given name. A null NextOfKins
                            // collection makes FirstOrDefault throw ArgumentNullException.
                            Relationship = new List<CodeableConcept>() {new CodeableConcept {Text = patient?.NextOfKins.FirstOrDefault()?.Relationship}},
                            Name = new HumanName() { Given = new List<string>() {patient?.NextOfKins.FirstOrDefault()?.Name ?? ""} },
                            Address = new Address() {Text = patient?.NextOfKins.FirstOrDefault()?.Residence},
                            Telecom = new List<ContactPoint>()
                            {
                                new ContactPoint()
                                {
                                    // The null-conditional only covers a missing kin. A kin whose
                                    // Contact is null throws at PrimaryPhone.
                                    System = ContactPoint.ContactPointSystem.Phone,
                                    Value = patient?.NextOfKins.FirstOrDefault()?.Contact.PrimaryPhone
                                }
                            }
                        }
                    }
                };

                // IsAlive and IsDeleted are read separately. A deleted patient who is alive is
                // therefore inactive but not deceased, and a living patient never gets a Deceased
                // value.
                if (!patient.IsAlive)
                {
                    // The death date is wrapped as a FHIR dateTime, so the deceased choice element
                    // holds a date, not a boolean.
                    fhirPatient.Deceased = new FhirDateTime(patient.DateOfDeath);
                }

                return fhirPatient;
            }
            catch (Exception ex)
            {
                // Rewraps any failure with the fixed prefix and the original message only.
                throw new ArgumentException("An error Occurred: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns an Encounter resource inside the same try-and-rethrow pattern as the other
        /// converters called by ConvertData.
        /// </summary>
        public static Resource? ConvertEncounterData(Models.Model model)
        {
            try
            {
                
                var encounter = model.Data.ToObject<EncounterVm>();

                // Create a FHIR encounter object
                var fhirEncounter = new Encounter()
                {

                    Subject = new ResourceReference("Patient/123"),
                    Class = new Coding("http://terminology.hl7.org/CodeSystem/v3-ActCode", "IMP", "inpatient encounter"),
                    Type = new List<CodeableConcept>
                    {
                        new CodeableConcept("http://terminology.hl7.org/CodeSystem/v2-0004","I","Inpatient"),
                    },
                    Period = new Period
                    {
                        Start = "2023-03-22T09:00:00-04:00",
                        End = "2023-03-22T10:00:00-04:00"
                    }
                };

                return fhirEncounter;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("An error Ocuured: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps a referral view model to a FHIR ServiceRequest. It sets one identifier from the
        /// referral GUID, one category coding, an occurrence period, requester and performer
        /// organizations addressed by facility code, one note, and one reason code for each
        /// referral reason.
        /// </summary>
        public static Resource? ConvertReferralToServiceRequestData(Models.Model model)
        {
            try
            {
                // Status, Priority and Intent below are assigned straight from the view model.
                // Unlike ConvertToServiceRequest, nothing here parses text into enums. A null
                // referral gives a null identifier value and then throws at referral.Status.
                var referral = model.Data.ToObject<ServiceRequestVm>();

                // Create a FHIR service request object
                var fhirServiceRequest = new ServiceRequest()
                {
                    Identifier = new List<Identifier>
                    {
                        new Identifier("https://afyakenyaapi.health.go.ke/partners/referals/search/guid/", referral?.ReferalGuid.ToString()),
                    },
                    Status = referral.Status,
                    Category = new List<CodeableConcept>
                    {
                        new CodeableConcept {

                            // The category name fills both the coding display and the concept
                            // text, so one value appears twice. The code comes from CategoryCode.
                            Coding = new List<Coding>
                            {
                                new Coding
                                {
                                    // Start, End and AuthoredOn below use the round-trip "o"
                                    // format, which keeps fractional seconds and any offset the
                                    // value carries, for example
                                    // 2024-01-05T08:30:00.0000000+03:00. Subject is set through
                                    // Url as an absolute address ending in ClientNumber, with the
                                    // raw number repeated as Display.
                                    System = "http://snomed.info/sct",
                                    Code = referral.CategoryCode,
                                    Display = referral.CategoryName
                                },
                            },
                            Text = referral.CategoryName
                        }
                    },
                    Priority = referral.Priority,
                    Occurrence = new Period
                    {
                        Start = referral.Start.ToString("o"),
                        End = referral.End.ToString("o")
                    },
                    AuthoredOn = referral.Created.ToString("o"),
                    Subject = new ResourceReference
                    {
                        Url = new Uri($"https://afyakenyaapi.health.go.ke/partners/registry/search/upi/{referral.ClientNumber}"),
                        Type = "Patient",
                        Display = referral.ClientNumber
                    },

                    Requester = new ResourceReference
                    {
                        Url = new Uri($"https://nhdd-api.health.go.ke/orgs/MOH-KENYA/sources/KMHFL/concepts/{referral.Requestor}"),
                        Type = "Organization",
                        Display = referral.Requestor
                    },

                    Performer = new List<ResourceReference>
                    {
                        new ResourceReference
                        {
                            // Requester and the single Performer use the same address scheme, each
                            // ending in the facility code and repeating it as Display. new Uri
                            // throws UriFormatException if the combined text is not a valid
                            // absolute URI, and the catch below rewraps that.
                            Url = new Uri($"https://nhdd-api.health.go.ke/orgs/MOH-KENYA/sources/KMHFL/concepts/{referral.Performer}"),
                            Type = "Organization",
                            Display = referral.Performer
                        }
                    },

                    Note = new List<Annotation>
                    {
                        new Annotation
                        {
                            // One annotation is always added and holds Notes even when Notes is
                            // null or empty.
                            Text = referral.Notes,
                        }
                    },
                    Intent = referral.Intent,
                    ReasonCode = new List<CodeableConcept>()
                };


                // ReasonCode starts as an empty list in the initializer so this loop can add to
                // it. With no ReferralReasons the request keeps that empty list.
                if (referral.ReferralReasons != null)
                {
                    foreach (var referralReason in referral.ReferralReasons)
                    {
                        // Each reason becomes its own concept with one coding, and its name is
                        // used as both display and text. Nothing removes duplicates, so a repeated
                        // reason is added twice.
                        fhirServiceRequest.ReasonCode.Add(new CodeableConcept
                        {
                            Coding = new List<Coding>
                            {
                                new Coding
                                {
                                    System = "https://nhdd-api.health.go.ke/orgs/MOH-KENYA/sources/nhdd/concepts/",
                                    Code = referralReason.Code,
                                    Display = referralReason.Name,
                                },
                            },
                            Text = referralReason.Name
                        });

                    }
                }

                return fhirServiceRequest;
            }
            catch (Exception ex)
            {
                // Rewraps any failure with the prefix and the original message, including the null
                // dereference that follows a null deserialization result.
                throw new ArgumentException("An error Ocuured: " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds a FHIR ServiceRequest from a ServiceRequestContract whose status, intent and
        /// priority arrive as text and are parsed into the library's enums. There is no try block,
        /// so parse failures surface as the framework's own exceptions, not as the prefixed
        /// ArgumentException the other converters throw. Collections that are null in the contract
        /// stay null. Subject and Requester are always created, with null fields when the source
        /// reference is missing.
        /// </summary>
        public static ServiceRequest? ConvertToServiceRequest(ServiceRequestContract fhirServiceRequest)
        {
            // Title casing below follows the current culture's TextInfo rules.
            var convertToTitleCase = CultureInfo.CurrentCulture.TextInfo;
            // Hyphenated codes become enum member names by title casing and then removing hyphens:
            // "entered-in-error" becomes "Entered-In-Error" and then "EnteredInError", and
            // "on-hold" becomes "OnHold". Enum.Parse ignores case, so removing the hyphens is what
            // lets multi-word codes match. Priority is title cased but keeps its hyphens, which
            // works for one-word codes such as "asap" becoming Asap. A null text makes ToTitleCase
            // throw, and an unknown one makes Enum.Parse throw ArgumentException.
            var serviceRequest = new ServiceRequest
            {
                Id = fhirServiceRequest.Resource.Id,
                Identifier = fhirServiceRequest.Resource.Identifier?.Select(identifier => new Identifier
                {
                    System = identifier.System,
                    Value = identifier.Value
                }).ToList(),
                Status = (RequestStatus)Enum.Parse(typeof(RequestStatus), convertToTitleCase.ToTitleCase(fhirServiceRequest.Resource.Status).Replace("-", ""), true),
                Intent = (RequestIntent)Enum.Parse(typeof(RequestIntent), convertToTitleCase.ToTitleCase(fhirServiceRequest.Resource.Intent).Replace("-", ""), true),

                Category = fhirServiceRequest.Resource.Category?.Select(category => new CodeableConcept
                {
                    Coding = new List<Coding>
                    {
                        new Coding
                        {
                            // Only the first coding of each category is copied. A category with
                            // null or no codings still gets a coding whose fields are all null.
                            System = category.Coding?.FirstOrDefault()?.System,
                            Code = category.Coding?.FirstOrDefault()?.Code,
                            Display = category.Coding?.FirstOrDefault()?.Display,
                        }
                    },
                    Text = category.Text
                }).ToList(),
                Priority = (RequestPriority)Enum.Parse(typeof(RequestPriority), convertToTitleCase.ToTitleCase(fhirServiceRequest.Resource.Priority), true),
                Subject = new ResourceReference
                {
                    Reference = fhirServiceRequest.Resource.Subject?.Reference,
                    Type = fhirServiceRequest.Resource.Subject?.Type,
                    Display = fhirServiceRequest.Resource.Subject?.Display
                },
                Occurrence = fhirServiceRequest.Resource.OccurrencePeriod == null ? null : new Period()
                {
                    Start = fhirServiceRequest.Resource.OccurrencePeriod.Start,
                    End = fhirServiceRequest.Resource.OccurrencePeriod.End
                },
                AuthoredOn = fhirServiceRequest.Resource.AuthoredOn,
                Requester = new ResourceReference
                {
                    Reference = fhirServiceRequest.Resource.Requester?.Reference,
                    Type = fhirServiceRequest.Resource.Requester?.Type,
                    Display = fhirServiceRequest.Resource.Requester?.Display
                },
                Performer = fhirServiceRequest.Resource.Performer?.Select(performer => new ResourceReference
                {
                    Reference = performer.Reference,
                    Type = performer.Type,
                    Display = performer.Display
                }).ToList(),
                ReasonCode = fhirServiceRequest.Resource.ReasonCode?.Select(reasonCode => new CodeableConcept
                {
                    Coding = new List<Coding>
                    {
                        new Coding
                        {
                            // Reason codes keep only their first coding and their text, like
                            // categories. Occurrence above is null when the contract has no
                            // period, and AuthoredOn is copied as given.
                            System = reasonCode.Coding?.FirstOrDefault()?.System,
                            Code = reasonCode.Coding?.FirstOrDefault()?.Code,
                            Display = reasonCode.Coding?.FirstOrDefault()?.Display,
                        }
                    },
                    Text = reasonCode.Text
                }).ToList(),
                Note = fhirServiceRequest.Resource.Note?.Select(note => new Annotation
                {
                    Text = note.Text,
                }).ToList(),


            };

            // Meta is copied only when present. LastUpdated is parsed with DateTimeOffset.Parse
            // under the current culture. A null value throws ArgumentNullException and unparsable
            // text throws FormatException, and both leave the method unwrapped.
            if (fhirServiceRequest.Resource.Meta != null)
            {
                serviceRequest.Meta = new Meta()
                {
                    VersionId = fhirServiceRequest.Resource.Meta.VersionId,
                    LastUpdated = DateTimeOffset.Parse(fhirServiceRequest.Resource.Meta.LastUpdated),
                };
            }

            // Never null here, even though the return type is nullable.
            return serviceRequest;
        }
    }
}
