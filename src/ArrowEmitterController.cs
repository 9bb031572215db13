/*
 * Fires every ArrowController under this object at once, and will not fire again until Reset.
 * Start caches the child arrows and the emitter's pose. emitArrow sets the Animator's shoot flag,
 * launches each arrow and spawns the optional effect, which is destroyed after 1.5 s. Reset clears
 * the flag, restores the pose and resets each arrow.
 */
using UnityEngine;

public class ArrowEmitterController : MonoBehaviour
{
    private ArrowController[] Arrows;

    public GameObject ArrowEmitEffect;
    
    public Animator Animator;
    
    private Vector3 _originalPosition;
    private Quaternion _originalRoation;
    
    private bool _isEmit = false;
    public bool isEmit => _isEmit;

    
    [HideInInspector]
    public GameObject Editor_ArrowPrefab;
    
    // unity 的 array 序列化会有问题，所以编辑器序列化需要单独处理
    [HideInInspector]
    public GameObject[] Editor_Arrows = new GameObject[4];
    [HideInInspector]
    public bool[] Editor_b_Arrows = new bool[4];
    void Start()
    {
        _originalPosition = transform.position;
        _originalRoation = transform.rotation;

        // Children are collected only once, so arrows added later are not fired.
        Arrows = GetComponentsInChildren<ArrowController>();
    }

    public void Reset()
    {
        _isEmit = false;
        Animator.SetBool("shoot",false);
        transform.position = _originalPosition;
        transform.rotation = _originalRoation;
        for (int i = 0, iMax = Arrows.Length; i < iMax; i++)
        {
            Arrows[i].Reset();
        }
    }

    public void emitArrow()
    {
        // With this guard, further hits, such as one from another arrow, do nothing until Reset.
        if (_isEmit)
            return;
        _isEmit = true;
        Animator.SetBool("shoot",true);
        for (int i = 0, iMax = Arrows.Length; i < iMax; i++)
        {
            Arrows[i].StartEmitting();
        }
        if (ArrowEmitEffect)
        {
            var go = Instantiate(ArrowEmitEffect);
            go.transform.position = transform.position;
            Destroy(go,1.5f);
        }
    }
}
