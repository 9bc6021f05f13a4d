/*
 * Keeps the camera chasing the ball each frame by turning toward it and easing toward a point
 * beside it, using unscaled time so it still moves while the game is paused. TransformVector turns
 * stick-style input into world directions that follow the camera's heading.
 */
using UnityEngine;
using Gardador.Toolkit.Utils;

public class CameraController : Singleton<CameraController>
{
    public float maxZ = 4f;
    public float height = 8f;
    public float distance = 6f;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(Match.Instance.ball.transform.position - transform.position, Vector3.up), Time.unscaledDeltaTime * 20f);

        Vector3 target = Match.Instance.ball.transform.position;
        // Limits how far the camera follows the ball along the field's length, so with maxZ 4 a
        // ball at z 9 puts the camera at z 4.
        target.z = Mathf.Clamp(target.z, -maxZ, maxZ);
        target.x += distance;
        target.y = height;

        transform.position = Vector3.Lerp(transform.position, target, Time.unscaledDeltaTime * 20f);
    }

    public Vector3 TransformVector(Vector3 v)
    {
        Vector3 h = transform.forward;
        h.y = 0f;

        // Only the level heading is used, so a tilted camera never adds vertical movement.
        return Quaternion.LookRotation(h, Vector3.up) * v;
    }
}
