namespace GALREVAN.ResContacts.Models
{
    /// <summary>
    /// Query for partners; it has no filter, so every partner of the application is listed.
    /// </summary>
    public class ResPartnerQueryModel
    {
    }
}
