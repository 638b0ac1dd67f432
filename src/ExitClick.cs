using UnityEngine;
using UnityEngine.SceneManagement;

public class ExitClick : MonoBehaviour {

    // Use this for initialization
    void Start () {

    }

    // Update is called once per frame
    void Update () {

    }

    void OnMouseUp()
    {
        // The scene load completes at the end of the frame, so the ad call below still runs.
        SceneManager.LoadScene("StartGame");
        EBAdsManager.Instance.ShowIntertitialAds();
	}

}
