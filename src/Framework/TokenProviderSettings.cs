namespace GALREVAN.Framework.Common.Configs
{
    /// <summary>
    /// Bound from the TokenProviderSettings section and registered as it is; nothing here reads it.
    /// </summary>
    public class TokenProviderSettings
    {
    }
}
