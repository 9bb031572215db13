/*
 * Shows the mask by making its canvas group opaque after a queued delay of 1.
 */
using UnityEngine;

public class LoadingMaskController : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    void Awake()
    {
        Loom.QueueOnMainThreadWithDely(()=>{
            if(this && this.gameObject)
            canvasGroup.alpha = 1;
        }, 1);
    }
}
