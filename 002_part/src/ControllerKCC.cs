using Fusion;

/// <summary>
/// The player's movement controller; the intro camera hands over to it with a fade.
/// </summary>
public class ControllerKCC : NetworkBehaviour
{
    public void FadeIn()
    {
        UIStuff.code.FadeIn();
    }
}
