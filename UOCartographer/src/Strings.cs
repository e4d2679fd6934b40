using System.Resources;

/// <summary>
/// OptionsForm's tooltip and message texts, from Strings.resx.
/// </summary>
internal static class Strings
{
    private static readonly ResourceManager resourceManager = new ResourceManager(typeof(Strings));

    internal static string GetString(string key)
    {
        return resourceManager.GetString(key);
    }
}
