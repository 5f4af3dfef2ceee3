/*
 * Turns the locally owned object from mouse or right-stick input, using the one axis mode set in
 * axes. Yaw is read from or added to the current rotation. Pitch is kept in rotationY, clamped and
 * written back, so the stored value, not the transform, decides the pitch.
 */
using UnityEngine;
using TNet;

[AddComponentMenu("Camera-Control/Mouse Look")]
public class MouseLook : TNBehaviour {

	public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2, JoystickRX = 3, JoystickRY = 4}
	public RotationAxes axes = RotationAxes.MouseXAndY;

	private float rotationY = 0F;
	public float sensitivityX = 15F;
	public float sensitivityY = 15F;
	public float minimumX = -360F;
	public float maximumX = 360F;
	public float minimumY = -60F;
	public float maximumY = 60F;

	void Update (){
		//Only rotate self...
		if (!tno.isMine)
			return;

		if (axes == RotationAxes.MouseXAndY)
		{
			// Yaw builds on the current local angle and has no limit. Pitch is summed and clamped:
			// for example, 55 plus an input of 1 times 15 gives 70, which is clamped to 60.
			float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX;
			
			rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
			rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
			
			transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
		}
		else if (axes == RotationAxes.MouseX)
		{
			transform.Rotate(0, Input.GetAxis("Mouse X") * sensitivityX, 0);
		}
		else if(axes == RotationAxes.JoystickRX) 
		{
			transform.Rotate(0, Input.GetAxis("JoystickR X") * sensitivityX, 0);
		}
		else if (axes == RotationAxes.MouseY)
		{
			rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
			rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
			
			transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
		}
		else if(axes == RotationAxes.JoystickRY) 
		{
			rotationY += Input.GetAxis("JoystickR Y") * sensitivityY;
			rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
			
			transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
		}

	}
	
	/// <summary>
	/// Freezing rotation keeps physics from turning the body against this script.
	/// </summary>
	void Start ()
	{
		// Make the rigid body not change rotation
		if (rigidbody)
			rigidbody.freezeRotation = true;
	}
}
