/// <summary>
/// On its stage's start gives a unit from the pool and spawns it offset along the caster's facing.
/// </summary>
public class SpawnUnitComponent : ActionComponent
{
    private ActionUnit caster;
    private ObjectPool<Unit> pool;
    private float offset;
    private Unit lastSpawned;

    public SpawnUnitComponent(ActionUnit caster, ObjectPool<Unit> pool, float offset)
    {
        this.caster = caster;
        this.pool = pool;
        this.offset = offset;
    }

    public override void OnStageStart(Action action)
    {
        lastSpawned = pool.Give();
        lastSpawned.SpawnIngame(caster.transform.position + caster.actionFacing * offset, this);
    }

    public Unit GetLastSpawnedUnit()
    {
        return lastSpawned;
    }

    public void OnUnitRecycle(Unit unit)
    {
        if (unit == lastSpawned)
        {
            lastSpawned = null;
        }
    }
}
