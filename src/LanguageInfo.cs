/// <summary>
/// Language table built on Localization.BaseLanguageInfo, with an empty constructor.
/// </summary>
public class LanguageInfo : Localization.BaseLanguageInfo
{
    public LanguageInfo()
    {
        // ###AI START(Do not modif this line)

        // ###AI END(Do not modif this line)
    }
}
