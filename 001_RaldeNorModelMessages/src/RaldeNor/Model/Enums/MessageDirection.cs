namespace RaldeNor.Model.Enums
{
    /// <summary>
    /// Which whispers a history request asks for; travels by member name.
    /// </summary>
    public enum MessageDirection
    {
        Received
    }
}
