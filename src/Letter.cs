/*
 * Carries one letter's addressee, mailing address, interpretation text and patient details as
 * plain strings that callers set one at a time. Nothing here checks or requires a value, so any of
 * them may be left null or empty.
 */
namespace EFR_Lib
{
    /// <summary>The content of an interpretation letter to the patient or to the provider.</summary>
    public class Letter
    {
        public string Name { get; set; }

        public string AddressPart1 { get; set; }

        public string AddressPart2 { get; set; }

        public string AddressPart3 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Country { get; set; }

        public string InterpretationText { get; set; }

        public string Gender { get; set; }

        public string Last4SSN { get; set; }

        public string PatientLastName { get; set; }

        public string WorkflowType { get; set; }
    }
}
