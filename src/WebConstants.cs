/*
 * MIME type strings used as default content and accept types.
 */
namespace EFR_Lib
{
    internal class WebConstants
    {
        internal const string JsonMimeType = "application/json";
        internal const string XmlMimeType = "application/xml";
    }
}
