using UnityEngine;

/// <summary>
/// Turns its object toward targets[0] while that is set.
/// </summary>
public class FacingTargetConstraint : MonoBehaviour
{
    public Transform[] targets;

    private void Update()
    {
        if (targets[0] != null)
        {
            transform.rotation = Quaternion.LookRotation(targets[0].position - transform.position);
        }
    }
}
