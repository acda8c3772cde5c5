/// <summary>
/// Kinds of usable thing; only the last five have hand visuals.
/// </summary>
public enum Items
{
    Fists,
    MemoryJar,
    OfficeTerminal,
    InvoluntarilyPortableRadio,
    HealthKit,
    ParticleEffect,
    Door,
    NoClipPoint,
    Chips,
    Vehicle,
    Knife,
    Flashlight,
    AlmondWater,
    GreasyMarshmallows,
    SquirtGun
}
