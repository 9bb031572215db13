/*
 * Freezes the object's world rotation at its value from Start by rewriting it every frame, so
 * rotating the parent never turns it.
 */
using UnityEngine;

public class CameraYRoationLocker : MonoBehaviour
 {
    private Quaternion _originalYRoation;

    private void Start()
    {
        _originalYRoation = transform.rotation;
    }
    private void Update() {
        transform.rotation = _originalYRoation;
    }
 }
