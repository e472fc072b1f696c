/*
 * Each frame turns every pivot toward the unit's pivotManagerRotation and the legs toward a level
 * heading, each by at most turnRate degrees per second. SetPivotsEnabled pauses only the pivots;
 * the legs keep turning. SavePivotRotations must run before RestorePivotRotations, since
 * savedRotations is null until then.
 */
using UnityEngine;

/// <summary>
/// Turns the upper-body pivots toward unit.pivotManagerRotation and the legs toward their target
/// direction, each at a turn rate.
/// </summary>
public class FacingPivotManager : MonoBehaviour
{
    /// <summary>
    /// Degrees per second; at 60 frames per second each step is 18 degrees.
    /// </summary>
    private const float turnRate = 1080f;

    [SerializeField]
    private Transform[] pivots;
    [SerializeField]
    private Transform legs;
    [SerializeField]
    private Unit unit;

    private bool pivotsEnabled = true;
    private Vector3 legDirection;
    private Quaternion[] savedRotations;

    public void SetPivotsEnabled(bool value)
    {
        pivotsEnabled = value;
    }

    public Quaternion GetRotation()
    {
        // With no pivots, the target rotation stands in for a current one.
        return pivots.Length > 0 ? pivots[0].rotation : unit.pivotManagerRotation;
    }

    public void SetLegTargetDirection(Vector3 direction)
    {
        // The y part is dropped so LookRotation gives a level heading.
        legDirection = new Vector3(direction.x, 0f, direction.z);
    }

    public void SavePivotRotations()
    {
        savedRotations = new Quaternion[pivots.Length];
        for (int i = 0; i < pivots.Length; i++)
        {
            savedRotations[i] = pivots[i].rotation;
        }
    }

    public void RestorePivotRotations()
    {
        for (int i = 0; i < pivots.Length; i++)
        {
            pivots[i].rotation = savedRotations[i];
        }
    }

    private void Update()
    {
        float step = turnRate * Time.deltaTime;
        if (pivotsEnabled)
        {
            foreach (Transform pivot in pivots)
            {
                pivot.rotation = Quaternion.RotateTowards(pivot.rotation, unit.pivotManagerRotation, step);
            }
        }
        // A zero direction, the default before any call, leaves the legs as they are.
        if (legs != null && legDirection != Vector3.zero)
        {
            legs.rotation = Quaternion.RotateTowards(legs.rotation, Quaternion.LookRotation(legDirection), step);
        }
    }
}
