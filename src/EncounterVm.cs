/*
 * Declares a type with no members, so instances carry no data.
 */
namespace GALTATO.Fhir.Models
{
    public class EncounterVm
    {
    }
}
