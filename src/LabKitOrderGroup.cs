/*
 * Holds one group of lab kit orders as settable properties: where it goes, which kit and order
 * type, a count and a patient list.
 */
using System.Collections.Generic;

namespace EFR_Lib
{
    public class LabKitOrderGroup
    {
        /// <summary>
        /// Nullable, so a group may carry no institution.
        /// </summary>
        public int? InstitutionId { get; set; }

        public string Facility { get; set; }

        public string StationNumber { get; set; }

        public string KitTypeCd { get; set; }

        public int OrderType { get; set; }

        public int KitTypeID { get; set; }

        public int Count { get; set; }

        public List<string> Patient { get; set; }
    }
}
