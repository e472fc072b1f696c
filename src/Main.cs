using UnityEngine;

public class Main : MonoBehaviour
{
    public static Main instance;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Whether a living loaded enemy of the caster is within range and inside the cone of angle
    /// radians (total width) around caster.actionFacing.
    /// </summary>
    public bool UnitHasEnemyInFront(ActionUnit caster, float range, float angle)
    {
        foreach (Unit unit in FindObjectsOfType<Unit>())
        {
            if (!unit.LoadedForPlay || unit.dead || !caster.IsAgainst(unit))
            {
                continue;
            }
            Vector3 toUnit = unit.Get2DPosition() - caster.Get2DPosition();
            if (toUnit.magnitude <= range && Vector3.Dot(caster.actionFacing.normalized, toUnit.normalized) >= Mathf.Cos(angle / 2f))
            {
                return true;
            }
        }
        return false;
    }
}
