namespace RaldeNor.Model.Enums
{
    /// <summary>
    /// Target language of translation and text-to-speech requests; travels by member name.
    /// </summary>
    public enum Language
    {
        NotDefined,
        English
    }
}
