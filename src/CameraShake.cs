/*
 * Damped spring that pulls the camera's local position back to zero: AddForce kicks the velocity
 * and FixedUpdate integrates it on each physics step.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public static CameraShake instance;

    Vector3 velocity = Vector3.zero;
    [SerializeField]
    float damping = 0.8f;
    [SerializeField]
    float tension;

    float fixedDamping;

    bool disabled = false;

    private void Awake()
    {
        instance = this;
        // damping is a per-second factor, and raising it to the step length gives the factor per
        // step; for example 0.8^0.02 is about 0.9955. It is computed once, so later changes to
        // damping or fixedDeltaTime have no effect.
        fixedDamping = Mathf.Pow(damping, Time.fixedDeltaTime);
    }

    private void Start()
    {
    }

    private void Update()
    {
        // X pressed while LeftShift is held; once disabled, shaking never resumes.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.X))
        {
            disabled = true;
        }
    }

    private void FixedUpdate()
    {
        // While disabled, the position stays where it is, and forces still build up velocity that
        // is never applied.
        if (disabled)
        {
            return;
        }
        velocity -= transform.localPosition * tension * Time.fixedDeltaTime;
        velocity *= fixedDamping;
        transform.localPosition += velocity * Time.fixedDeltaTime;
    }

    public void AddForce(Vector3 force)
    {
        velocity += force;
    }
}
