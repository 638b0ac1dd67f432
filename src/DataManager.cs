using UnityEngine;

/// <summary>
/// Kept alive across scene loads and reached through Instance; owns the sound flag (1 on, 0 off)
/// and the best score, both stored in PlayerPrefs.
/// </summary>
public class DataManager : MonoBehaviour
{
    private static DataManager instance = null;
    public static DataManager Instance { get { return instance; } }
    private int sound;

    public string admobId;
    public string unityAdsId;

    // Use this for initialization
    public void Awake()
    {
        // Kiểm tra xem đã có Instance trong scene chưa
        if(PlayerPrefs.HasKey("sound")) {
            // On first run the key is missing, so sound defaults to on and is written back at
            // once, so later runs read it from storage.
            sound = PlayerPrefs.GetInt("sound");
        } else {
            sound = 1;
            PlayerPrefs.SetInt("sound", 1);
        }
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        // Gán biến Instance bằng đối tượng của scene
        instance = this;
        // Đối tượng vẫn tồn tại ở các scene sau
        DontDestroyOnLoad(this.gameObject);
    }

    public void ChangeSound()
    {
        // Flips between 1 and 0; this relies on the stored value only ever being 0 or 1.
        sound = 1 - sound;
        PlayerPrefs.SetInt("sound", sound);
    }

    public int GetSound()
    {
        return sound;
    }

    public int GetHighScore()
    {
        // Defaults to 0 when no best score has been saved yet.
        return PlayerPrefs.GetInt("high_score", 0);
    }

    public void SetHighScore(int highScore)
    {
        PlayerPrefs.SetInt("high_score", highScore);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
