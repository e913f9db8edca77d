/*
 * Turns drag input into an orbit: this object's rotation is driven by pitch and yaw, and a
 * separate camera transform sits a fixed distance behind it. Update adds mouse-axis movement to
 * viewAngle while the action key is held, while actionKey is None, or while any touch is present,
 * and keeps both angles in (-180, 180]. LateUpdate applies viewAngle, places the camera at
 * -forward times offset from the world origin, and, after autoRotateDelay seconds without input,
 * yaws this object around world up and copies the result back into viewAngle.
 */
using UnityEngine;
 
public class OrbitCamera : MonoBehaviour
{
    private const float MOUSE_SPEED = 100;
 
    [SerializeField]
    private KeyCode actionKey = KeyCode.Mouse0;
 
    [SerializeField]
    private bool invertDirection = false;
 
    [SerializeField, Range(0, 10)]
    private float sensitivity = 5.0f;
 
    [SerializeField]
    private float offset = 10.0f;
 
    [SerializeField]
    private bool autoRotate = true;
    [SerializeField]
    private float autoRotateSpeed = 30.0f;
    [SerializeField]
    private float autoRotateDelay = 3f;
 
    [SerializeField]
    private Transform cameraTransform;
 
    private float lastInteractTime;
 
    private Vector3 viewAngle = Vector3.zero;
 
    void Update()
    {
        float direction = (invertDirection) ? -1 : 1;

        // With actionKey set to None the condition is always true, so input is read every frame.
        if (Input.GetKey(actionKey) || actionKey == KeyCode.None || Input.touches.Length > 0)
        {
            viewAngle.x += Input.GetAxis("Mouse Y") * sensitivity * Time.deltaTime * MOUSE_SPEED * direction;
            viewAngle.y -= Input.GetAxis("Mouse X") * sensitivity * Time.deltaTime * MOUSE_SPEED * direction;
            // Each frame with input restarts the idle countdown that LateUpdate checks before
            // auto-rotating.
            lastInteractTime = Time.time;
        }
        viewAngle.x = NormalizeAngle(viewAngle.x);
        viewAngle.y = NormalizeAngle(viewAngle.y);
    }
 
    void LateUpdate()
    {
        transform.eulerAngles = viewAngle;
        // The position is in world space, so the orbit centre is the world origin, not this
        // object's position.
        cameraTransform.position = -transform.forward * offset;
        if (autoRotate && Time.time - lastInteractTime > autoRotateDelay)
        {
            transform.Rotate(Vector3.up, autoRotateSpeed * Time.deltaTime);
            // Copying the angles back lets the next drag continue from the auto-rotated heading
            // instead of snapping back.
            viewAngle = this.transform.eulerAngles;
        }
    }
 
    /// <summary>
    /// Wraps an angle into (-180, 180]: 370 gives 370 - 1*360 = 10; -30 gives -30 + 360 = 330, then
    /// 330 - 360 = -30; 200 becomes -160; 180 stays 180.
    /// </summary>
    private float NormalizeAngle(float angle)
    {
        if (angle >= 360 || angle < 0)
        {
            angle -= Mathf.Floor(angle / 360) * 360;
        }

        if (angle > 180)
        {
            angle -= 360;
        }

        return angle;
    }

    /// <summary>
    /// The cleared angles take effect at the next LateUpdate.
    /// </summary>
    public void ResetRotation()
    {
        viewAngle = Vector3.zero;
    }
}
