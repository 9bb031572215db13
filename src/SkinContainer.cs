/*
 * Plain component holding a skinned mesh renderer and a mesh reference.
 */
using UnityEngine;

public class SkinContainer : MonoBehaviour
{
    public SkinnedMeshRenderer skinnedMeshRenderer;
    public Mesh mesh;
}
