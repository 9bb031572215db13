/*
 * Follows the player on X and Z at the offset measured in Start, keeping the height fixed at the
 * player's starting Y, easing toward that target each LateUpdate and adding AdtionOffset.
 */
using UnityEngine;

/**
 *摄像机控制类
 */
public class CameraController : MonoBehaviour
{

	[Header("摄像机追踪速度")]
	public float FollowingSpeed = 0.1f;

	[Header("角色控制器")]
	public Transform PlayerTransform;

	private Vector3 _offset;

	private float _originalY;

	public Vector3 AdtionOffset = Vector3.zero;


	// Use this for initialization
	void Start()
	{
		_offset = transform.position - PlayerTransform.position;

		_originalY = PlayerTransform.position.y;
	}

	/// <summary>
	/// Snaps straight to the target and clears the extra offset.
	/// </summary>
	public void AimToPlayer()
	{
		AdtionOffset = Vector3.zero;
		if(PlayerTransform)
		{
			transform.position = new Vector3(PlayerTransform.position.x, _originalY, PlayerTransform.position.z) + _offset;
		}
	}

	// Update is called once per frame
	void LateUpdate()
	{
		if (PlayerTransform)
		{
			// Each frame covers a fixed fraction of the remaining gap, so with 0.1 a gap of 10
			// closes by 1. Because AdtionOffset is added after the lerp, it builds up each frame:
			// the camera settles at target plus AdtionOffset divided by FollowingSpeed, so (1,0,0)
			// at 0.1 rests 10 units away.
			Vector3 offsetPos = Vector3.Lerp(transform.position, new Vector3(PlayerTransform.position.x, _originalY, PlayerTransform.position.z) + _offset, FollowingSpeed);
			transform.position = offsetPos + AdtionOffset;
		}
	}
}
