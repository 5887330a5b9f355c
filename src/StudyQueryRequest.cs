/*
 * Carries a single patient ICN as the body of a study query.
 */
namespace EFR_Lib
{
    public class StudyQueryRequest
    {
        public string patientICN { get; set; }
    }
}
