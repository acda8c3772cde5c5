/// <summary>
/// The two kinds of entity, numbered from zero in this order.
/// </summary>
public enum EntityType
{
    Smiler,
    Hound
}
