namespace RaldeNor.Model.Enums
{
    /// <summary>
    /// Kind of user in a UserInfo record; written and parsed back by member name.
    /// </summary>
    public enum UserType
    {
        NotDefined
    }
}
