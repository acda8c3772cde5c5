using UnityEngine;

/// <summary>
/// The avatar in the menu; a new avatar that loaded as a full body becomes the account's avatar.
/// </summary>
public class MenuSkin : MonoBehaviour
{
    public void AvatarValid()
    {
        AccountInfo.equipped_skins[0] = GetComponent<SkinLoader>().avatarUrl;
    }
}
