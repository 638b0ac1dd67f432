/*
 * Reads touches on the bt_down, bt_left, bt_right and bt_cycle buttons and forwards them to
 * BlockManager.Instance with its own repeat timing. Each button has a timer that grows by
 * Time.deltaTime every frame and a flag set when a release on that button is seen. While a touch
 * rests on a button, the action fires when the timer reaches its threshold or the flag is set, and
 * both are then reset. Left and right need 0.2 s, rotate 0.3 s, and down fires at most once per
 * frame.
 */
using UnityEngine;

public class Control : MonoBehaviour {

    /// <summary>
    /// Threshold for left and right; rotate uses 0.3 s written inline.
    /// </summary>
    private const double DELTA_TIME = 0.2;
    private float deltaTimeLeft = 0;
    private float deltaTimeRight = 0;
    private float deltaTimeCircle = 0;
    private float deltaTimeDown = 0;
    private bool isUpLeft = false;
    private bool isUpRight = false;
    private bool isUpCircle = false;
    private bool isUpDown = false;
    /// <summary>
    /// Static, so shared by every Control; while true, bt_down presses are ignored until a release
    /// on bt_down clears it.
    /// </summary>
    public static bool isNew = false;
    // Use this for initialization
    void Start()
    {
    }
    
    // Update is called once per frame
    void Update()
    {
        // All four timers run every frame, held or not, so a button left alone for 0.2 s fires at
        // once on its next press.
        deltaTimeLeft += Time.deltaTime;
        deltaTimeRight += Time.deltaTime;
        deltaTimeCircle += Time.deltaTime;
        deltaTimeDown += Time.deltaTime;
        if (Input.GetMouseButton(0))
        {
            foreach (Touch touch in Input.touches)
            {
                Ray ray = Camera.main.ScreenPointToRay(new Vector3(touch.position.x, touch.position.y));
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                {
                    if (hit.transform != null)
                    {
                        // Hitting a hidden button returns from Update, skipping the other touches
                        // and the release handling this frame.
                        if (!hit.transform.gameObject.GetComponent<Renderer>().enabled)
                        {
                            return;
                        }
                            if (hit.transform.gameObject.name.StartsWith("bt_down"))
                            {
                                // After Down fires, deltaTimeDown is 0; the next frame adds a
                                // positive Time.deltaTime, so a held bt_down calls Down once per
                                // frame.
                                if (deltaTimeDown >= 1e-19 || isUpDown)
                                {
                                    if (!isNew)
                                    {
                                        
                                        deltaTimeDown = 0;
                                        isUpDown = false;
                                        BlockManager.Instance.Down();
                                    }
                                }
                            }
                            if (hit.transform.gameObject.name.StartsWith("bt_left"))
                            {
                                // Example: a tap released after 0.05 s sets isUpLeft, so a second
                                // tap 0.1 s after the first moves at once even though
                                // deltaTimeLeft is only about 0.1.
                                if (deltaTimeLeft >= DELTA_TIME || isUpLeft)
                                {
                                    deltaTimeLeft = 0;
                                    isUpLeft = false;
                                    BlockManager.Instance.Left();
                                }
                            }
                            if (hit.transform.gameObject.name.StartsWith("bt_right"))
                            {
                                if (deltaTimeRight >= DELTA_TIME || isUpRight)
                                {
                                    deltaTimeRight = 0;
                                    isUpRight = false;
                                    BlockManager.Instance.Right();
                                }
                            }
                            if (hit.transform.gameObject.name.StartsWith("bt_cycle"))
                            {
                                if (deltaTimeCircle >= 0.3 || isUpCircle)
                                {
                                    deltaTimeCircle = 0;
                                    isUpCircle = false;
                                    BlockManager.Instance.Round();
                                }
                            }
                    }
                }
            }
        }
        // A release counts only when its ray hits the button; the flag then lets the next press
        // act without waiting for the timer.
        if (Input.GetMouseButtonUp(0))
        {
            foreach (Touch touch in Input.touches)
            {
                Ray ray = Camera.main.ScreenPointToRay(new Vector3(touch.position.x, touch.position.y));
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                {
                    if (hit.transform != null)
                    {
                        if (!hit.transform.gameObject.GetComponent<Renderer>().enabled)
                        {
                            return;
                        }
                        if (hit.transform.gameObject.name.StartsWith("bt_down"))
                        {
                            isUpDown = true;
                            isNew = false;
                        }
                        if (hit.transform.gameObject.name.StartsWith("bt_left"))
                        {
                            isUpLeft = true;
                        }
                        if (hit.transform.gameObject.name.StartsWith("bt_right"))
                        {
                            isUpRight = true;
                        }
                        if (hit.transform.gameObject.name.StartsWith("bt_cycle"))
                        {
                            isUpCircle = true;
                        }
                    }
                }
            }
        }
    }
}
