/*
 * Destroys its own GameObject after deathtimer seconds of accumulated frame time.
 */
using UnityEngine;

public class destroyMe : MonoBehaviour
{
    public float deathtimer = 10;
    private float timer = 0;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Time.deltaTime is scaled, so a time scale of 0 also stops the countdown.
        timer += Time.deltaTime;
        if(timer >= deathtimer)
        {
            Destroy(gameObject);
        }
        
    }
}
