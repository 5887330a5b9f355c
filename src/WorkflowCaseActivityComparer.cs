/*
 * Treats two in-process kit details as equal when their ActivityId values match, ignoring every
 * other property.
 */
using System.Collections.Generic;

namespace EFR_Lib
{
    public class WorkflowCaseActivityComparer : IEqualityComparer<LabInProcessKitDetails>
    {
        public bool Equals(LabInProcessKitDetails x, LabInProcessKitDetails y)
        {
            // Both arguments must be non-null, or this throws NullReferenceException.
            return x.ActivityId == y.ActivityId;
        }

        public int GetHashCode(LabInProcessKitDetails obj)
        {
            // Hashing only ActivityId keeps the hash consistent with Equals.
            return obj.ActivityId.GetHashCode();
        }
    }
}
