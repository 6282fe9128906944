/*
 * Scrolls the main texture of one material on this object's renderer, using a speed per axis.
 */
using UnityEngine;

public class UVscroll : MonoBehaviour
{
    public float scrollSpeedX = 0.5f;
    public float scrollSpeedY = 0.5f;
    
    public int materialId;

    Renderer rend; 

    void Start()
    {
        rend = GetComponent<Renderer>(); 
    }

    void Update()
    {
        // The offset grows with elapsed time, so a speed of 0.5 reaches 1.0 after two seconds.
        float moveX = Time.time * scrollSpeedX;
        float moveY = Time.time * scrollSpeedY; 

        rend.materials[materialId].SetTextureOffset("_MainTex", new Vector2(moveX, moveY));
    }

}
