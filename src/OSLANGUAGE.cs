namespace Dravario.Win32
{
    /// <summary>
    /// The system's UI language, as far as the templates tell languages apart: simplified and
    /// traditional Chinese, Japanese, English, and OTHER for any other language.
    /// </summary>
    public enum OSLANGUAGE
    {
        CHS,
        CHT,
        JP,
        USENG,
        OTHER
    }
}
