using Fusion.Photon.Realtime;

/// <summary>
/// The logged-in account, filled by the login. emotes reads as "x&amp;a,b,c", equipped_skins as
/// [0] the avatar and [3] the car, inventory as "battery&amp;squirt&amp;water&amp;marshmallows&amp;kits&amp;hp".
/// </summary>
public static class AccountInfo
{
    public static string id = "";
    public static string username = "";
    public static string rank = "";
    public static int rankRaw;
    public static int chips;
    public static string banned = "";
    public static string emotes = "";
    public static string[] equipped_skins = new string[0];
    public static string inventory = "";
    public static int profilePicture;
    public static bool offlineMode;
    public static AuthenticationValues authValues = new AuthenticationValues();
}
