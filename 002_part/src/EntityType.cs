public enum EntityType
{
    Smiler,
    Hound,
    Bacteria,
    Partygoer
}
