/*
 * Forwards mouse clicks on this object's collider to the BlockManager singleton.
 */
using UnityEngine;

public class BoxClick : MonoBehaviour
{
    void Start()
    {
        
    }
    
    void Update()
    {
        
    }

    void OnMouseDown()
    {
        BlockManager.Instance.BoxClick();
    }
}
