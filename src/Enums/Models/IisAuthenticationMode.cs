namespace Scada.Common.Deployment.Enums.Models
{
    /// <summary>
    /// The two authentication modes accepted by IIisEngine.SetAuthenticationMode.
    /// </summary>
    public enum IisAuthenticationMode
    {
        Anonymous,
        Windows
    }
}
