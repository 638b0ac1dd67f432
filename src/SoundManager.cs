using UnityEngine;

/// <summary>
/// Kept alive across scene loads and reached through Instance; holds the background music, the
/// AudioSource on its own object.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private static SoundManager instance = null;
    public static SoundManager Instance { get { return instance; } }

    public void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    public void StopBgMusic()
    {
        GetComponent<AudioSource>().Stop();
    }
}
