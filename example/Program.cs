using GALTATO.Fhir.Functions;
using GALTATO.Fhir.Models;
using Hl7.Fhir.Serialization;
using Newtonsoft.Json;

// Reads the Model JSON file named by the one argument and prints the converted resource as FHIR JSON.
var model = JsonConvert.DeserializeObject<Model>(File.ReadAllText(args[0]))!;
var resource = FhirResourceConverter.ConvertData(model);
Console.WriteLine(resource?.ToJson(pretty: true));
