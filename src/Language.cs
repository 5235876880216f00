/// <summary>
/// Static settings holding the channel, the language name and the nation.
/// </summary>
public class Language
{
    public enum Nation
    {
        China,
        Overseas
    }

    public static string channel = "android";
    public static string languageName = "English";
    public static Nation nation = Nation.China;
}
