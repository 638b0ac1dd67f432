/*
 * While this object is pressed, calls BlockManager.Instance.Down whenever accumulated frame time
 * reaches 0.01 s, every frame at 60 fps; OnMouseDown presets the timer so the first call comes on
 * the next Update.
 */
using UnityEngine;

public class DownClick : MonoBehaviour
{

    double deltaTime;
    private bool isAction;
    private double TIME_TO_CHANGE = 0.01;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

        if (isAction)
        {
            deltaTime += Time.deltaTime;
            if (deltaTime>= TIME_TO_CHANGE)
            {
                deltaTime = 0;
                BlockManager.Instance.Down();
            }
        } 
    }

    void OnMouseDown()
    {
        deltaTime = TIME_TO_CHANGE;
        isAction = true;
    }

    void OnMouseUp()
    {
        deltaTime = 0;
        isAction = false;
        
        
    }
}
