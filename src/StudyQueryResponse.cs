/*
 * Holds the studies array of a study query reply, which stays null if unset.
 */
namespace EFR_Lib
{
    public class StudyQueryResponse
    {
        public Study[] studies { get; set; }
    }
}
