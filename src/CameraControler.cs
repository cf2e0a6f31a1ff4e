/*
 * Keeps the camera at a fixed offset from the player and swings that offset around the world up
 * axis while the right mouse button is held. Start captures the starting offset, CameraOrbit
 * rotates it by horizontal mouse movement and re-aims, and LateUpdate re-applies it every frame so
 * the camera follows the player at the same distance.
 */
using UnityEngine;

public class CameraControler : MonoBehaviour
{
    [SerializeField] private float zoomSpeed = 5f;
    [SerializeField] private float rotationSpeed = 5f;
    [SerializeField] private float minDistance = 5f;
    [SerializeField] private float maxDistance = 50f;
    [SerializeField] private float minAngle = 10f;
    [SerializeField] private float maxAngle = 90f;
    [SerializeField] private Transform player;
    
    private Transform myTransform;
    private Vector3 offset;
    private Vector3 mouseOrigin;
    private bool isRotating = false;
    private float currentDistance;
    private float currentAngle;
    public Vector3 rotateStartPosition = Vector3.zero;
    public Vector3 rotateCurrentPosition = Vector3.zero;
    public Quaternion newRotation;
    private void Start()
    {
        myTransform = this.transform;
        // The offset comes from where the camera and player sit in the scene, so their editor
        // placement sets the orbit's distance and height.
        offset = myTransform.position - player.position;
        CameraOrbit();
    }
    private void Update()
    {
        if (Input.GetMouseButton(1))
        {
            CameraOrbit();
        }
    }

    void MouseScroll()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        currentDistance -= scroll * zoomSpeed;
        currentDistance = Mathf.Clamp(currentDistance, minDistance, maxDistance);
        currentAngle -= scroll * rotationSpeed;
        currentAngle = Mathf.Clamp(currentAngle, minAngle, maxAngle);
    }

    private void CameraOrbit()
    {
        // Rotating about Vector3.up keeps the offset's length and height; e.g. Mouse X of 2 with
        // rotationSpeed 5 turns it 10 degrees.
        offset = Quaternion.AngleAxis(Input.GetAxis("Mouse X") * rotationSpeed, Vector3.up) * offset;
        transform.position = player.position + offset;
        transform.LookAt(player.position);
    }
    
    private void LateUpdate()
    {
        // LateUpdate runs after the player has moved this frame; it sets position only, so the
        // view direction changes only inside CameraOrbit.
        myTransform.position = player.position + offset;
    }
}
