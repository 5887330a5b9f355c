namespace VeteransAffairs.Registries.BusinessManager
{
    // The values are the ids of the matching reference rows in db/.

    /// <summary>STD_WKFACTIVITYTYPE ids; the lab order activity (3) also holds the lab's results.</summary>
    public enum WorkFlowActivityTypes
    {
        LabResults = 3,
        Results = 3,
        KIT_ORDERED = 4,
        KIT_RECEIVED = 5,
        KIT_COMPLETE = 6,
        LabAcceptance = 7,
        Interpretation = 8,
        EFRInterpretation = 8,
        QualityAssurance = 9
    }

    /// <summary>STD_WKFACTIVITYSTS ids.</summary>
    public enum WorkflowCaseActivityStatus
    {
        PENDING = 1,
        WAITING_FOR_REVIEW = 2,
        TestComplete = 6,
        Approved = 7,
        OverallResult = 8
    }

    /// <summary>STD_WKFCASESTS ids.</summary>
    public enum WorkFlowCaseStatus
    {
        OPEN = 1
    }

    /// <summary>STD_WKFCASETYPE ids: the biochemical (metals) lab and the molecular (fragment) lab.</summary>
    public enum WorkFlowTypes
    {
        Lab = 3,
        LAB = 3,
        BioChemicalPathology = 3,
        FragLab = 4,
        LAB_MF = 4,
        MolecularPathology = 4
    }

    /// <summary>STD_REFERRALSTS ids.</summary>
    public enum ReferralStatus
    {
        CLOSED = 2
    }

    /// <summary>STD_USERACTIVITYTYPE ids of the session log.</summary>
    public enum DVEIRUserActivityType
    {
        View = 1,
        Insert = 2,
        Update = 3,
        Delete = 4
    }
}
