/*
 * Exposes a script-callable web method that returns the unit and reference range for a test and
 * analyte pair. It asks UnitTestReferenceRangeManager for the matching range row and copies its
 * range text, unit id and unit name into the nested TestReferenceRange, which is serialized back
 * to the caller.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Script.Services;
using VeteransAffairs.Registries.Business;
using VeteransAffairs.Registries.BusinessManager;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class ReferenceRangeTestUnits : System.Web.Services.WebService
{
    public ReferenceRangeTestUnits()
    {
    }

    [WebMethod()]
    public TestReferenceRange GetUnitAndReferenceRange(int testId, int analyteId)
    {
        STD_ANALYTE_TEST_REFERENCE_RANGE testReferenceRange = new UnitTestReferenceRangeManager().GetTestReferenceRange(testId, analyteId);

        if (testReferenceRange != null)
        {
            // The unit name comes through the row's STD_UNIT association rather than a separate
            // lookup.
            return new TestReferenceRange { RefRange = testReferenceRange.REFERENCE_RANGE, UnitId = testReferenceRange.STD_UNITS_ID, UnitName = testReferenceRange.STD_UNIT.NAME };
        }

        // With no matching row the caller gets a zero unit id and empty strings instead of null.
        return new TestReferenceRange { UnitId = 0, RefRange = String.Empty, UnitName = String.Empty };
    }

    /// <summary>
    /// Settable properties and a parameterless constructor give the web service serializer what it
    /// needs to build the reply.
    /// </summary>
    public class TestReferenceRange
    {
        public int UnitId { get; set; }
        public string UnitName { get; set; }
        public string RefRange { get; set; }

        public TestReferenceRange()
        {

        }
    }
}
