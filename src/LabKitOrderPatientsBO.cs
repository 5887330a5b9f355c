/*
 * Carries data only and has no behaviour. Callers fill the properties and read them back, with the
 * recipient, the shipping address and the ordering contacts kept as separate strings.
 */
using System;

namespace EFR_Lib
{
    /// <summary>A patient's lab kit order: who gets the kit, where it goes and who ordered it.</summary>
    public class LabKitOrderPatientsBO
    {
        /// <summary>
        /// Identifies the workflow case that this kit order belongs to.
        /// </summary>
        public int WkfCaseId { get; set; }

        public string PatientName { get; set; }

        public string KitType { get; set; }

        /// <summary>
        /// Nullable, so an order can be carried before it has an ordered date.
        /// </summary>
        public DateTime? KitOrderedDate { get; set; }

        public string TEFSCRep { get; set; }

        public string CALTEFENContactNm { get; set; }

        public string CALTEFENContactPh { get; set; }

        public string InstName { get; set; }

        public string StationNumber { get; set; }

        /// <summary>
        /// A plain flag that callers set, with no logic behind it here.
        /// </summary>
        public bool FromStock { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string AddressLine3 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string ZipPlus4 { get; set; }

        public string County { get; set; }

        public string Country { get; set; }
    }
}
