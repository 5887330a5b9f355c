/*
 * Casts between these members and stored ints depend on these exact values.
 */
namespace VeteransAffairs.Registries.Enumerations
{
    /// <summary>STD_REFERRALSTS ids.</summary>
    public enum ReferralStatusEnum
    {
        NotEligible = 3,
        ReferralDuplicate = 5,
        PendingExport = 6,
        Exported = 10
    }
}
