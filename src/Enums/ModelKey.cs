/*
 * Names the five conversion jobs that a Model's key chooses between.
 */
namespace GALTATO.Fhir.Models.Enums
{
    public enum ModelKey
    {
        Patients,
        Encounters,
        ServiceRequests,
        ClaimBundle,
        PreAuthBundle
    }
}
