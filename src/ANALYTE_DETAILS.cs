namespace EFR_Lib
{
    /// <summary>One analyte line of an interpretation letter.</summary>
    public class ANALYTE_DETAILS
    {
        public string TestMethod { get; set; }

        public string Analyte { get; set; }

        public string Result { get; set; }

        public string Range { get; set; }
    }
}
