/*
 * Scales the attached camera's field of view at startup by the ratio of the screen height,
 * measured at the reference width, to ManualHeight.
 */
using System;
using UnityEngine;

public class CameraAdjust : MonoBehaviour
{
    public int ManualWidth = 750;
    public int ManualHeight = 1334;

    void Start()
    {
        var cameraHeight = Mathf.RoundToInt(Convert.ToSingle(ManualWidth) / Screen.width * Screen.height);
        Camera camera = GetComponent<Camera>();
        float fovAdjust = (float)cameraHeight / ManualHeight;
        camera.fieldOfView = camera.fieldOfView * fovAdjust;
    }
}
