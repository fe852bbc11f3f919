namespace GALREVAN.Framework.Business
{
    /// <summary>
    /// The user who makes a request; only passed on to the services.
    /// </summary>
    public class RequestUser
    {
    }
}
