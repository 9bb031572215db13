/*
 * Drops its IronHammerController when shootConnectLine is called, at most once per Reset, and
 * shows an optional break effect at the block's position for 1.5 seconds. Reset restores the start
 * pose and resets the hammer.
 */
using UnityEngine;

public class IronBlockController : MonoBehaviour
{
    [Header("铁块")]
    public IronHammerController IronBlock;
    public GameObject IronBreakEffect;

    private Vector3 _originalPosition;

    private Quaternion _originalRoation;

    private bool _isDrop = false;

    public bool isDrop
    {
        get
        {
            return _isDrop;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        _originalPosition = transform.position;
        _originalRoation = transform.rotation;
    }


    public void Reset()
    {
        _isDrop = false;
        transform.position = _originalPosition;
        transform.rotation = _originalRoation;
        IronBlock.Reset();
    }

    public void shootConnectLine()
    {
        // Further calls do nothing until Reset clears the flag.
        if (_isDrop)
            return;
        _isDrop = true;
        IronBlock.StartFalling();
        if (IronBreakEffect)
        {
            GameObject fxObj = GameObject.Instantiate(IronBreakEffect);
            fxObj.transform.position = transform.position;
            GameObject.Destroy(fxObj, 1.5f);
        }
    }

}
