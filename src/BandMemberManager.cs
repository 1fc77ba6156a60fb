/*
 * Drives one band member. It picks the mesh for its type, lets the player drag from it with the
 * mouse to aim a walking direction, and kills it when it leaves the camera view or when kill is
 * called. The mouse callbacks set the direction, the selection-cylinder flags and the aiming line.
 * Update turns these into velocity, heading, a waddle tilt and the cylinder's scale. Every death
 * goes through die, which calls onBandMemberDie before destroying the object, so listeners must
 * subscribe before the member can die.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BandMemberManager : MonoBehaviour
{

    /// <summary>
    /// The int value of this enum indexes meshList and is passed to MusicMixer as a track index, so
    /// its order must match those arrays.
    /// </summary>
    public enum BandMemberType : int {BrassHi, BrassLow, Kicks, Snares, Cymbals};
    public delegate void OnBandMemberDie(BandMemberManager bandMember);

    Renderer rend;
    public GameObject selectedCylinder;
    public GameObject meshRenderer;
    public GameObject[] meshList;
    private LineRenderer lineRenderer;
    public BandMemberType bandMemberType;
    private MusicMixer musicMixer;
    private bool attenuateMusic;

    public GameObject ragdoll;

    public bool startWalkingOnAwake;

    private float cylinderMinSize = 0.1f;
    private float cylinderMaxSize = 5f;
    private float cylinderCurrentSize = 0.1f;
    private float cylinderExpandingSpeed = 10f;
    private float cylinderShrinkingSpeed = 0.1f;
    private float cylinderExpandingBaseSpeed = 0.1f;
    private bool cylinderExpanding;
    private bool cylinderShrinking;

    private bool mouseDown;
    private Vector3 lastMousePosition;

    private Vector3 direction = Vector3.zero;
    private Rigidbody rigidbody;
    public float moveSpeed = 10f;
    private float rotationSpeed = 40f;
    private float stepRotation = 12f;
    private float stepRotationMultiplier = 1f;
    private float stepRotationTimeBetweenPositionSwap = 0.3f;
    private float stepRotationTime;

    public OnBandMemberDie onBandMemberDie;

    private float deathprecision = 0.1f;

    private float timeStart;
    // Start is called before the first frame update
    void Start()
    {
        // Hides the default mesh before switching to the one for this type, so only one mesh is
        // visible.
        meshRenderer.SetActive(false);
        meshRenderer = meshList[(int)bandMemberType];
        meshRenderer.SetActive(true);
        rend = meshRenderer.GetComponent<Renderer>();
        rigidbody = GetComponent<Rigidbody>();
        // The member starts kinematic and stands still until it is given a non-zero direction.
        rigidbody.isKinematic = true;

        lineRenderer = GetComponentInChildren<LineRenderer>();

        musicMixer = FindObjectOfType<MusicMixer>();

        if (startWalkingOnAwake) {
            direction = transform.forward.normalized * moveSpeed;
            rigidbody.isKinematic = false;
        }

        // Marks the spawn time for the grace period on off-camera deaths in Update.
        timeStart = Time.time;
                
    }

    // Update is called once per frame
    void Update()
    {

        if (cylinderExpanding || cylinderShrinking) {
            if (cylinderExpanding) {
                // Eases toward the maximum size and adds a fixed step each frame, so it arrives in
                // a finite number of frames. For example, at a deltaTime of 0.016 a size of 0.1
                // becomes 0.1 + 4.9*0.016*10 + 0.1 = 0.984.
                cylinderCurrentSize = cylinderCurrentSize + (((cylinderMaxSize - cylinderCurrentSize) * Time.deltaTime) * cylinderExpandingSpeed) + cylinderExpandingBaseSpeed;
                if (cylinderCurrentSize >= cylinderMaxSize) {
                    cylinderCurrentSize = cylinderMaxSize;
                    cylinderExpanding = false;
                }
            } else {
                // The fixed step of 0.1 per frame dominates here. From 5 at a deltaTime of 0.016
                // the size falls by about 0.108, to roughly 4.892, so shrinking takes about 49
                // frames.
                cylinderCurrentSize = cylinderCurrentSize - ((((cylinderCurrentSize - cylinderMinSize) * Time.deltaTime) * cylinderShrinkingSpeed) + cylinderExpandingBaseSpeed);
                if (cylinderCurrentSize <= cylinderMinSize) {
                    cylinderCurrentSize = cylinderMinSize;
                    cylinderShrinking = false;
                }
            }
            // Only x and z follow the size, so the cylinder stays a flat disc of height 0.1.
            selectedCylinder.transform.localScale = new Vector3(cylinderCurrentSize, 0.1f, cylinderCurrentSize);
        }

        // Rotate
        rigidbody.velocity = direction;
        // The turn rate scales with how far off the heading is. At 90 degrees off it is 90/180*40
        // = 20 degrees per second, converted to radians because RotateTowards takes radians.
        float angle = Vector3.Angle(direction, transform.forward) / 180f * rotationSpeed * Time.deltaTime * Mathf.Deg2Rad;
        Vector3 newDirection = Vector3.RotateTowards(transform.forward, direction.normalized, angle, 0f);
        transform.rotation = Quaternion.LookRotation(newDirection);
        // Resetting the mesh to the body heading every frame keeps the waddle tilt below from
        // building up.
        meshRenderer.transform.rotation = Quaternion.LookRotation(newDirection);

        if (direction.magnitude > 0f) {
            stepRotationTime = stepRotationTime + Time.deltaTime;
            if (stepRotationTime >= stepRotationTimeBetweenPositionSwap) {
                // Subtracting the period instead of zeroing keeps the leftover time, so the tilt
                // flips every 0.3 s regardless of frame length.
                stepRotationTime = stepRotationTime - stepRotationTimeBetweenPositionSwap;
                stepRotationMultiplier = stepRotationMultiplier * -1f;
            }
            // Rocks the mesh by 12 degrees about its forward axis, alternating sides.
            meshRenderer.transform.rotation = meshRenderer.transform.rotation * Quaternion.Euler(0f, 0f, stepRotation * stepRotationMultiplier);
        } else {
            if (stepRotationTime > 0f) {
                // A stopped member restarts its waddle phase from zero the next time it walks.
                stepRotationTime = 0f; 
            }
        }

        // Die
        if (!isInCamera()) {
            float deathTime = Time.time - timeStart;
            // Members that are off screen within 1.5 s of spawning are spared, so the camera can
            // reach them first.
            if (deathTime < 1.5f) {
                Debug.Log("?!? NOT IN CAMERA BUT SAVED " + gameObject.name + " AT " + deathTime);
            } else {
                Debug.Log("??? NOT IN CAMERA " + gameObject.name + " AT " + deathTime);
                die();
            }
        }
    }

    void OnMouseEnter() {

        // Pointer events over UI elements are ignored, here and in every mouse callback below.
        if (!EventSystem.current.IsPointerOverGameObject()) {

            // Highlights the member only when no button is held, or when the press started on this
            // member. Dragging in from elsewhere therefore selects nothing.
            if (!Input.GetMouseButton(0) || mouseDown) {
                
                rend.material.color = Color.gray;
                cylinderExpanding = true;
                cylinderShrinking = false;
                
                if (attenuateMusic) {
                    musicMixer.Focus((int)bandMemberType);
                }
            }

        }

    }

    void OnMouseOver() {
    }

    void OnMouseExit() {

        if (!EventSystem.current.IsPointerOverGameObject()) {

            rend.material.color = Color.white;

            // While a drag that began here is still held, the selection stays expanded after the
            // cursor leaves.
            if (!mouseDown) {

                cylinderExpanding = false;
                cylinderShrinking = true;

                if (attenuateMusic) {
                    musicMixer.FocusClear();
                }

            } 
        }

    }

    void OnMouseDrag() {

        if (!EventSystem.current.IsPointerOverGameObject()) {

            // Holds the drag target for OnMouseUp. It is a NaN vector when the cursor ray misses
            // the ground plane.
            lastMousePosition = getMousePosition();

            // Draws the aiming line from the member to the cursor. OnMouseUp clears it by setting
            // the count to zero.
            lineRenderer.positionCount = 2;
            lineRenderer.SetPositions(new Vector3[] {transform.position, lastMousePosition});

        }

    }

    void OnMouseDown() {

        if (!EventSystem.current.IsPointerOverGameObject()) {

            mouseDown = true;

        }

    }

    void OnMouseUp() {

        if (!EventSystem.current.IsPointerOverGameObject()) {

            cylinderExpanding = false;
            cylinderShrinking = true;

            if (attenuateMusic) {
                musicMixer.FocusClear();
            }
            
            mouseDown = false;

            // The member walks at moveSpeed toward the last drag point. If that point is the
            // member's own position, normalizing gives zero, so the direction stays zero.
            direction = ((lastMousePosition - transform.position).normalized) * moveSpeed;
            if (direction.magnitude > 0f) {
                // Physics is enabled only when there is somewhere to walk.
                rigidbody.isKinematic = false;
            }

            lineRenderer.positionCount = 0;
        }

    }

    void OnMouseUpAsButton() {

        if (!EventSystem.current.IsPointerOverGameObject()) {

            // Releasing over the member itself stops it. Resetting the drag target means a later
            // release with no drag gives a zero direction.
            direction = Vector3.zero;
            rigidbody.isKinematic = true;
            lastMousePosition = transform.position;

        }
    }

    Vector3 getMousePosition() {
        // The cursor ray is intersected with the horizontal plane at the member's own height.
        float targety = transform.position.y;

        // Create a ray from the mouse cursor on screen in the direction of the camera.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        // if the ray is parallel to the plane, there is no point of intersection
        if (Mathf.Approximately(ray.direction.y, 0) || (targety - ray.origin.y) * ray.direction.y < 0) {
            // There is no hit when the ray is parallel to the plane or points away from it.
            return new Vector3(float.NaN, float.NaN, float.NaN);
        }

        // lambda is the distance along the ray to the plane. For example, origin y 20, direction y
        // -0.5 and target y 0 give lambda 40.
        float lambda = (targety - ray.origin.y) / ray.direction.y;
        Vector3 point = ray.origin + lambda * ray.direction;
        // Sets y to the exact height to remove rounding error.
        point = new Vector3(point.x, transform.position.y, point.z);
        return point;
    }

    bool isInCamera() {
        Vector3 cameraPoint = Camera.main.WorldToViewportPoint (transform.position);
        
        // Viewport coordinates run from 0 to 1 on screen, and deathprecision adds a 0.1 margin. An
        // x of -0.05 still counts as inside, while -0.15 does not.
        return (cameraPoint.x + deathprecision >= 0f) && (cameraPoint.x - deathprecision <= 1f) && (cameraPoint.y + deathprecision >= 0f) && (cameraPoint.y - deathprecision <= 1f);
    }

    private void die() {
        if (onBandMemberDie != null) {
            // Listeners run before Destroy, so they can still read this member.
            onBandMemberDie(this);
        }
        Destroy(gameObject);
    }

    public void kill(Vector3 sourcePosition) {

        // Throws if the mesh has no BoxCollider. The collider is enabled so the flung mesh can
        // collide.
        BoxCollider collider = meshRenderer.GetComponent<BoxCollider>();
        collider.enabled = true;

        // Moves the mesh out from under this object so it survives the Destroy in die.
        meshRenderer.transform.parent = transform.parent;

        Rigidbody meshRB = meshRenderer.AddComponent<Rigidbody>();
        meshRB.mass = 0.1f;
        // The push is twice the offset from the source. A mesh 1 unit away flies off at 2 units
        // per second.
        meshRB.velocity = (meshRenderer.transform.position - sourcePosition) * 2f;

        die();
    }

    public void stop() {
        // Only clears the direction, so Update sets the velocity to zero on the next frame and the
        // kinematic state is left unchanged.
        direction = Vector3.zero;
    }

}
