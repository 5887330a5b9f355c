namespace EFR_Lib
{
    /// <summary>
    /// ActivityId defaults to zero when unset, so such kits all match each other under
    /// WorkflowCaseActivityComparer.
    /// </summary>
    public class LabInProcessKitDetails : LabKitOrderedAndReceivedBO
    {
        /// <summary>
        /// Workflow case activity ID
        /// </summary>
        public int ActivityId { get; set; }
    }
}
