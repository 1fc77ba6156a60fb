/*
 * Moves a rigidbody camera rig along a polyline of waypoints at a fixed height and speed, slowing
 * it near listed slow points and, when slowOnRoute is set, near every waypoint after the first.
 * Awake flattens the route and appends the route slows. Start places the rig on the first
 * waypoint. Update snaps to each waypoint once the distance travelled on the current segment
 * reaches its length, then heads for the next one. Passing the last waypoint ends the run and
 * reports a win to GameManager.
 */
using UnityEngine;

public class CameraDirector : MonoBehaviour
{

    public bool debug = true;

    public Vector3[] route;

    public bool lookTowardsDirection;
    public float height = 20f;
    public float speed = 10f;

    public float smoothTurnsRadius = 15f;

    /// <summary>
    /// slowPoints, slowRadiuses and slowFactors are parallel arrays indexed together, so they must
    /// have the same length.
    /// </summary>
    public Vector3[] slowPoints;
    public float[] slowRadiuses;
    public float[] slowFactors;

    public float slowSmoothDistance = 10f;
    public bool slowOnRoute = true;
    public float slowOnRouteRadius = 15f;
    public float slowOnRouteFactor = 0.5f;

    private int next;
    private Vector3 direction;
    private Rigidbody body;
    private bool ended;

    void Awake() {
        body = GetComponent<Rigidbody>();

        // Force y level
        for (int i = 0; i < route.Length; i++) {
            // Forces every waypoint to the same height, so the rig moves only horizontally.
            route[i].y = height;
        }

        // Auto-add slows to route
        if (slowOnRoute) {
            Vector3[] oldSlowPoints = slowPoints;
            float[] oldSlowRadiuses = slowRadiuses;
            float[] oldSlowFactors = slowFactors;

            // Skips route[0], the start point. For example, 2 manual slows and 5 waypoints give 2
            // + 5 - 1 = 6 entries.
            slowPoints = new Vector3[oldSlowPoints.Length + route.Length - 1];
            slowRadiuses = new float[oldSlowPoints.Length + route.Length - 1];
            slowFactors = new float[oldSlowPoints.Length + route.Length - 1];
            for (int i = 0; i < oldSlowPoints.Length; i++) {
                slowPoints[i] = oldSlowPoints[i];
                slowRadiuses[i] = oldSlowRadiuses[i];
                slowFactors[i] = oldSlowFactors[i];
            }

            for (int i = 1; i < route.Length; i++) {
                slowPoints[oldSlowPoints.Length + i - 1] = route[i];
                slowRadiuses[oldSlowPoints.Length + i - 1] = slowOnRouteRadius;
                slowFactors[oldSlowPoints.Length + i - 1] = slowOnRouteFactor;
            }
        }
    }

    void Start()
    {
        // Needs at least two waypoints, since it reads route[1].
        body.position = route[0];
        next = 1;
        direction = route[next] - route[next - 1];
    }

    void Update()
    {

        // Progress is measured as straight-line distance from the segment's start. Once it reaches
        // the segment's length the rig snaps to the end waypoint, cancelling any overshoot.
        float distance = Vector3.Distance(route[next - 1], body.position);
        if (distance >= direction.magnitude) {
            body.position = route[next];
            next = next + 1;
            if (next < route.Length) {
                direction = route[next] - route[next - 1];
            } else {
                // End is reached only after the final waypoint has been snapped to.
                End();
            }
        }

        if (ended) {

            body.velocity = Vector3.zero;

        } else {

            float speedScale = 1f;
            for (int i = 0; i < slowPoints.Length; i++) {
                // Each slow ramps in over slowSmoothDistance centred on its radius. With radius 15
                // and distance 10, it begins at 20 and reaches full effect at 10.
                float slowSmoothLeft = slowRadiuses[i] - (slowSmoothDistance / 2f);
                float slowSmoothRight = slowRadiuses[i] + (slowSmoothDistance / 2f);
                float dist = DistanceNoY(body.position, slowPoints[i]);
                if (dist <= slowSmoothRight) {
                    // Piece-wise linear smooth of slowFactors between smoothLeft (1) and smoothRight (1 - smoothAmount)
                    float t = (slowSmoothRight - dist) / (slowSmoothRight - slowSmoothLeft);
                    // Where slows overlap, the later entry in the arrays overwrites the scale of
                    // earlier ones.
                    speedScale = Mathf.Lerp(1f, slowFactors[i], t);
                }

            }

            // Velocity per the direction, with a known speed
            Vector3 velocity = (speed * speedScale) * Vector3.Normalize(direction);

            body.velocity = velocity;

            // Optionally, look towards direction
            if (lookTowardsDirection) {
                // Yaw is measured from world forward, so a rig facing +Z gets a rotation of zero.
                var angle = Vector3.SignedAngle(Vector3.forward, direction, Vector3.up);
                transform.rotation = Quaternion.Euler(0f, angle, 0f);
            }

        }


        if (debug) {
            DebugRoute();
            DebugSlows();
            DebugVelocity();
        }

    }

    private void End() {
        ended = true;
        body.velocity = Vector3.zero;
        Debug.Log("Camera director ended!");
        // GameOver ignores repeat calls.
        FindObjectOfType<GameManager>().GameOver(true);
    }

    private void DebugRoute() {
        for (int i = 1; i < route.Length; i++) {
            Vector3 from = ToStreetLevel(route[i - 1]);
            Vector3 to = ToStreetLevel(route[i]);
            Debug.DrawLine(from, to, Color.green);
            // The offset copies thicken the drawn route.
            Debug.DrawLine(from + new Vector3(1f, 0f, -1f), to + new Vector3(1f, 0f, -1f), Color.green);
            Debug.DrawLine(from + new Vector3(-1f, 0f, 1f), to + new Vector3(-1f, 0f, 1f), Color.green);
            Debug.DrawLine(from + new Vector3(2f, 0f, -2f), to + new Vector3(2f, 0f, -2f), Color.green);
            Debug.DrawLine(from + new Vector3(-2f, 0f, 2f), to + new Vector3(-2f, 0f, 2f), Color.green);
        }
    }

    private void DebugSlows() {
        for (int i = 0; i < slowPoints.Length; i++) {
            for (int angle = 0; angle < 360; angle+=10) {
                // Spokes every 10 degrees, each as long as the radius, outline each slow circle.
                Vector3 dir = Quaternion.Euler(0f, angle, 0f) * Vector3.forward * slowRadiuses[i];
                Debug.DrawRay(ToStreetLevel(slowPoints[i]), dir, Color.blue);
            }
        }
    }

    private void DebugVelocity() {
        Vector3 root = ToStreetLevel(body.position);
        Vector3 velocity = body.velocity * 0.4f;
        // Fans several rays of 0.4 times the velocity over plus and minus 20 degrees.
        for (int angle = -20; angle <= 20; angle += 5) {
            Debug.DrawRay(root, Quaternion.Euler(0f, angle, 0f) * velocity, Color.red);
        }
    }

    private Vector3 ToStreetLevel(Vector3 point) {
        // Drawn just above ground level so the lines stay visible.
        return new Vector3(point.x, 0.1f, point.z);
    }

    private Vector3 ToZeroLevel(Vector3 point) {
        return new Vector3(point.x, 0f, point.z); 
    }

    private float DistanceNoY(Vector3 a, Vector3 b) {
        return Vector3.Distance(ToZeroLevel(a), ToZeroLevel(b));
    }


}
