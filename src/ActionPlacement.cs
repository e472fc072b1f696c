using UnityEngine;

/// <summary>
/// A move that can tell the signed distance it still has to cover along the caster's facing.
/// </summary>
public interface IDecayToMoveComp
{
    float GetRemainingMove();
}

/// <summary>
/// Where an attack sits: along actionFacing turned by angle degrees, ahead of the caster by offset
/// plus the moves still to come (all of them with sumMoves, else the first with distance left),
/// shifted by the knockback slide due within moveCalc seconds.
/// </summary>
public class ActionPlacement
{
    public ActionUnit caster;

    private float offset;
    private IDecayToMoveComp[] moves;
    private float angle;
    private bool sumMoves;
    private float moveCalc;

    public ActionPlacement(float offset, IDecayToMoveComp move, float angle = 0, bool sumMoves = false)
        : this(offset, new IDecayToMoveComp[] { move }, angle, sumMoves)
    {
    }

    public ActionPlacement(float offset, IDecayToMoveComp[] moves = null, float angle = 0, bool sumMoves = false, float moveCalc = 0)
    {
        this.offset = offset;
        this.moves = moves ?? new IDecayToMoveComp[0];
        this.angle = angle;
        this.sumMoves = sumMoves;
        this.moveCalc = moveCalc;
    }

    public Vector3 Direction
    {
        get { return Quaternion.Euler(0, angle, 0) * caster.actionFacing; }
    }

    public Vector3 GetPosition()
    {
        float distance = offset;
        foreach (IDecayToMoveComp move in moves)
        {
            float remaining = move.GetRemainingMove();
            distance += remaining;
            if (!sumMoves && remaining != 0)
            {
                break;
            }
        }
        return caster.Get2DPosition() + caster.GetCollisionAgent().ExpectedTravel(moveCalc) + Direction * distance;
    }
}
