/// <summary>
/// The interface texts the scripts show, in English.
/// </summary>
public static class LangStrings
{
    /// <summary>
    /// Each text is a static field, not a const, so any code can replace it at run time.
    /// </summary>
    public static string comingSoonTitle = "Coming Soon";
    public static string comingSoonMessage = "This feature is coming soon!";
    public static string errorBanTitle = "You Are Banned";
    /// <summary>
    /// Ends inside an open yellow color tag, so whatever is appended after it shows in yellow in
    /// TextMeshPro rich text.
    /// </summary>
    public static string errorBanMessage = "You have been banned from the game. Reason: <color=yellow>";
    public static string errorCannotSleepTitle = "Cannot Sleep";
    public static string errorCannotSleepText = "Only the driver can sleep in this vehicle.";
    public static string errorEnterARoomName = "Enter a room name first!";
    /// <summary>
    /// Only the ERROR word is red; the closing tag returns the rest of the text to the normal
    /// color.
    /// </summary>
    public static string errorFailedNetworkOperationAfterTenTries = "<color=red>ERROR</color>: Could not reach the server after several tries!";
    public static string errorFeatureNotAvailableInOfflineModeTitle = "This feature is not available in offline mode!";
    public static string errorLoggedOutTitle = "Logged Out";
    public static string errorLoggedOutMessage = "You have been logged out. Please log in again.";
    public static string errorSelfReport = "You can't report yourself!";
    public static string errorUnknownTitle = "Unknown Error";
    public static string errorUnknownMessage = "An unknown error occurred. Please try again later.";
    public static string errorUsernameDoesntExist = "<color=red>ERROR</color>: This username does not exist!";
    /// <summary>
    /// Opens a green color tag that this text does not close.
    /// </summary>
    public static string greenChatPrefix = "<color=green><< ";
    public static string hintGetOutOfTheVehicle = "Get out of the vehicle";
    public static string hintHostileEntity = "Hostile Entity";
    public static string hintPlayer = "Player";
    public static string hintSafeEntity = "Safe Entity";
    public static string hintSleepInThisVehicle = "Sleep in this vehicle";
    /// <summary>
    /// Ends with a colon and a space, so a name can follow directly.
    /// </summary>
    public static string notifPlayerDied = "Player died: ";
    /// <summary>
    /// Starts with a space, so it reads as a suffix after a name.
    /// </summary>
    public static string notifPlayerJoined = " joined the game!";
    /// <summary>
    /// Starts by closing bold and color tags, so the text in front of it must open both of them for
    /// the tags to pair.
    /// </summary>
    public static string notifPlayerLeft = "</b></color> left the game.";
    public static string notifPlayerWon = "Player escaped: ";
    public static string notifProgressUploadedSuccessfully = "Progress uploaded successfully!";
    public static string notifReportSent = "Report sent. Thank you!";
    public static string notifVehicleLocked = "Vehicle locked";
    public static string notifVehicleRemoved = "Vehicle removed";
    public static string notifVehicleUnlocked = "Vehicle unlocked";
    /// <summary>
    /// Starts with a space, so it follows a number.
    /// </summary>
    public static string payoutChips = " chips";
    public static string payoutDidntGetAnything = "You didn't collect any chips this time.";
    /// <summary>
    /// Begins with a line break, so it goes on its own line under the text before it.
    /// </summary>
    public static string payoutDontNeedRank = "\nYour rank doesn't need rank points.";
    public static string payoutMoreHPMoreRank = "The more HP you keep, the more rank you get!";
    /// <summary>
    /// Also begins with a line break; the rank value follows it.
    /// </summary>
    public static string payoutRank = "\nRank: ";
    /// <summary>
    /// The three multiplier suffixes follow the chip amount; they differ by how much HP the player
    /// kept.
    /// </summary>
    public static string payoutX1Chips = " (x1)";
    public static string payoutX2Chips = " (x2 for high HP)";
    public static string payoutX3Chips = " (x3 for full HP)";
    public static string payoutYouGot = "You got ";
    /// <summary>
    /// Names a single forbidden character for private room names.
    /// </summary>
    public static string privateRoomIllegalCharacter = "Room names can't contain '#'!";
    public static string promptBackToMenuTitle = "Back to the Menu?";
    public static string promptBackToMenuMessage = "Are you sure you want to go back to the main menu?";
    public static string promptLinkTitle = "Open the Link?";
    /// <summary>
    /// Leaves a yellow color tag open for the text appended after it.
    /// </summary>
    public static string promptLinkMessage = "Do you want to open this link in your browser? <color=yellow>";
    public static string promptQuitTitle = "Quit the Game?";
    public static string promptQuitMessage = "Are you sure you want to quit the game?";
    /// <summary>
    /// Ends with a colon and a space for the list that follows.
    /// </summary>
    public static string uiPlayersListTitle = "Players: ";
}
