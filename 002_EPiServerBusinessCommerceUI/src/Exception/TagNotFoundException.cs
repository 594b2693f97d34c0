namespace EPiServer.Business.Commerce.Exception
{
    /// <summary>
    /// Thrown when a tag that is to be edited no longer exists.
    /// </summary>
    public class TagNotFoundException : System.Exception
    {
        public TagNotFoundException(string message)
            : base(message)
        {
        }
    }
}
