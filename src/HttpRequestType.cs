namespace EFR_Lib
{
    /// <summary>The HTTP methods WebRequestor writes requests with; the names are the method names.</summary>
    public enum HttpRequestType
    {
        Get,
        Post,
        Put,
        Delete
    }
}
