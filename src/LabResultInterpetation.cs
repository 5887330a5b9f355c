/*
 * Carries data only and has no behaviour. AcceptedDate is nullable, so a row can exist before it
 * has an acceptance date.
 */
using System;

namespace EFR_Lib
{
    /// <summary>A lab acceptance activity waiting for, or holding, its interpretation.</summary>
    public class LabResultInterpetation
    {
        public int CaseId { get; set; }

        public int ActivityId { get; set; }

        public DateTime? AcceptedDate { get; set; }

        public string PatientName { get; set; }

        public int CaseTypeId { get; set; }

        public string CaseType { get; set; }

        public string StationNumber { get; set; }

        public string Institution { get; set; }
    }
}
