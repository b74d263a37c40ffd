using UnityEngine;

/// <summary>
/// Shows the avatar sprite whose name is the avatar id.
/// </summary>
public class SpriteChanger : MonoBehaviour
{
    [SerializeField] SpriteRenderer rend;
    [SerializeField] Sprite[] avatars;

    public void setAvatar(string avatarId)
    {
        foreach (Sprite avatar in avatars)
        {
            if (avatar.name == avatarId)
                rend.sprite = avatar;
        }
    }
}
