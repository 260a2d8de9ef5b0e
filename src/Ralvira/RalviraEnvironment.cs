namespace Ralvira
{
    /// <summary>
    /// The RALVIRA API environments. Custom takes its URL from the BaseApiServiceUrl setting.
    /// </summary>
    public enum RalviraEnvironment
    {
        Live,
        Staging,
        Development,
        Custom
    }
}
