using System;

namespace EFR_Lib
{
    /// <summary>
    /// This BO represents a single lab kit order record 
    /// when it has been received at the Testing Location.
    /// </summary>
    public class LabKitOrderedAndReceivedBO : LabKitOrderPatientsBO
    {
        /// <summary>
        /// Testing Location Name
        /// </summary>
        public string ReceivingFacility { get; set; }

        /// <summary>
        /// Status is free text.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Date Lab Kit order was received by Testing Location
        /// </summary>
        public DateTime? ReceivedDate { get; set; }
    }
}
