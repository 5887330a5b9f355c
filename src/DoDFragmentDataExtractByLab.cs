/*
 * Pairs a source lab's name with the newest creation date among that lab's raw fragment data rows.
 */
using System;

namespace EFR_Lib
{
    public class DoDFragmentDataExtractByLab
    {
        public string LabName { get; set; }

        public DateTime LastExtractReceivedDate { get; set; }
    }
}
