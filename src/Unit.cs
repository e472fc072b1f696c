/*
 * Base for pooled units with health, an HP bar, a collision agent, buffs, timed invulnerability,
 * falling and a delayed death. A unit is set up once on first load, reset on every load, and
 * unloads after the death timer runs out or after a fall passes y = −3. Each frame, Update checks
 * whether the unit is loaded, then dead, then disabled, then falling, before calling OnUpdate.
 * Damage passes through every buff before OnDamage applies it.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Random = UnityEngine.Random;

[RequireComponent(typeof(SphereCollider))]
public class Unit : LevelLayerObject, IHaveCollisionAgent, IGet2DPosition
{
    [SerializeField]
    private int maxHealth = 1;
    [SerializeField]
    public float speed;
    [SerializeField]
    private float mass = 1;

    [NonSerialized]
    public bool canFall = true;

    protected float baseSpeed;

    /// <summary>
    /// Lies between negative values and maxHealth. Heal clamps it at the top, and damage can drive
    /// it below zero.
    /// </summary>
    protected int health;

    [SerializeField]
    protected HPBar hpBar;

    [SerializeField]
    private bool loadForTesting;

    /// <summary>
    /// Counts down each frame in OnUpdate. Any value above zero blocks Damage.
    /// </summary>
    protected float invulnerabilityTime;
    private bool falling;
    private float fallSpeed;
    /// <summary>
    /// Used for both vertical and horizontal fall acceleration.
    /// </summary>
    private float fallAcceleration = 25f;

    /// <summary>
    /// Sideways drift while falling, aimed away from the terrain still under the unit.
    /// </summary>
    private float horizontalFallSpeed;
    private Vector3 horizontalFallDirection = Vector3.zero;
    private float horizontalFallDistanceTraveled;

    public enum Team
    {
        Player,
        Enemy,
        Neutral
    }

    [NonSerialized]
    public bool disabled;
    [SerializeField]
    public FacingPivotManager pivotManager;
    public Quaternion pivotManagerRotation = Quaternion.identity;

    [SerializeField]
    public UnitAnimations animations;

    [SerializeField]
    public TransformAnimations transformAnimations;
    /// <summary>
    /// Completed on every load and activated by Die. Update ticks it only while the unit is dead.
    /// </summary>
    protected Timer deathTimer = new Timer(3f, 0f);

    protected CollisionAgent collisionAgent;

    // Intended for submerged/underground stuff rn.
    public bool dead;

    protected SpawnUnitComponent spawningComponent;
    /// <summary>
    /// Each buff is both key and value. Lookups therefore use Buff's equality, and GetBuff returns
    /// the stored instance.
    /// </summary>
    private Dictionary<Buff, Buff> buffs = new Dictionary<Buff, Buff>();

    public bool isPlayer;
    public Team team;
    protected bool canGiveTransferCharge = true;

    // Start is called before the first frame update
    private void Start()
    {
        if(loadForTesting)
        {
            LoadForPlay();
        }
    }

    /// <summary>
    /// The spawner is stored before loading so that a later UnloadForPlay can report the recycle
    /// back to it.
    /// </summary>
    public void SpawnIngame(Vector3 position, SpawnUnitComponent spawningComponent)
    {
        this.spawningComponent = spawningComponent;
        transform.position = position;
        LoadForPlay();
    }

    protected override void OnFirstTimeLoadForPlay()
    {
        base.OnFirstTimeLoadForPlay();

        health = maxHealth;

        // Replaces the serialized prefab reference with a fresh instance. Because this runs only
        // on first load, each unit keeps one bar for its lifetime.
        hpBar = Instantiate(hpBar);
        hpBar.Setup(maxHealth);

        // The agent pulls the per-frame speed from GetExpectedSpeed and calls OnCollisionAgentMove
        // when the unit moves.
        collisionAgent = new CollisionAgent(GetComponent<SphereCollider>(), transform, mass, GetExpectedSpeed, OnCollisionAgentMove);

        if(transformAnimations)
        {
            transformAnimations.OnFirstTimeLoadForPlay();
            transformAnimations.SetParent(this);
        }
    }

    /// <summary>
    /// Resets all per-life state, so a recycled unit starts alive, full, grounded and registered
    /// for collisions.
    /// </summary>
    protected override void OnLoadForPlay()
    {
        base.OnLoadForPlay();

        disabled = false;
        dead = false;

        CollisionManager.instance.RegisterAgent(collisionAgent);

        health = maxHealth;

        hpBar.gameObject.SetActive(true);
        hpBar.UpdateVisual(health);

        falling = false;
        fallSpeed = 0f;
        horizontalFallSpeed = 0f;
        horizontalFallDirection = Vector3.zero;
        horizontalFallDistanceTraveled = 0f;

        // The agent's state is cleared before the teleport, and the height is flattened to 0 after
        // it.
        collisionAgent.ClearState();

        Teleport(transform.position);

        pivotManagerRotation = Quaternion.identity;

        transform.position = new Vector3(transform.position.x, 0f, transform.position.z);

        deathTimer.Complete();

        if(transformAnimations)
        {
            transformAnimations.OnLoadForPlay();
        }

        if(pivotManager != null)
        {
            pivotManager.SetPivotsEnabled(true);
        }
    }

    public override void UnloadForPlay()
    {
        base.UnloadForPlay();

        CollisionManager.instance.UnregisterAgent(collisionAgent);

        // The HP bar and buffs are cleared after Recycle. The spawner is told last.
        Recycle();

        hpBar.HideStun();
        hpBar.gameObject.SetActive(false);

        // The values are copied with ToList because RemoveBuff deletes entries, and deleting from
        // a dictionary while enumerating it throws.
        foreach (Buff B in buffs.Values.ToList())
        {
            RemoveBuff(B, true);
        }

        if (spawningComponent != null)
            spawningComponent.OnUnitRecycle(this);
    }

    private void UpdateInvulnerability()
    {
        if(invulnerabilityTime > 0f)
        {
            invulnerabilityTime -= Time.deltaTime;
        }
    }

    private void CheckForFall()
    {
        // Casts a 0.25-radius sphere downward from one unit above the unit, over 10 units, against
        // the terrain layer. No hit starts a fall.
        if(falling || !canFall) return;

        if(!Physics.SphereCast(new Ray(transform.position + Vector3.up, Vector3.down), 0.25f, 10f, LayerLibrary.terrainLayer))
        {
            StartFalling();
        }
    }

    protected virtual void StartFalling()
    {
        falling = true;
        // Collisions are turned off for the rest of the fall and turned back on only through the
        // load path.
        collisionAgent.detectCollisions = false;

        RaycastHit[] hits = Physics.SphereCastAll(transform.position + Vector3.up, collisionAgent.GetColliderRadius(), Vector3.down, 10f, LayerLibrary.terrainLayer);
        horizontalFallDirection = Vector3.zero;
        for(int i = 0; i < hits.Length; i++)
        {
            // Sums the offsets from each hit terrain object to the unit, keeping the unit's own
            // height. If the sum is zero, or nothing was hit, Normalize leaves a zero vector and
            // UpdateFall skips the drift.
            horizontalFallDirection += (transform.position - hits[i].transform.position);
        }
        horizontalFallDirection.y = 0;
        horizontalFallDirection.Normalize();
        horizontalFallSpeed = 2f;
    }

    private void UpdateFall()
    {
        // Vertical speed grows by 25 per unit of time. Starting from y = 0, the drop 12.5t²
        // reaches the −3 limit at about t ≈ 0.49.
        fallSpeed += fallAcceleration * Time.deltaTime;

        transform.position += Vector3.down * fallSpeed * Time.deltaTime;

        if(horizontalFallDirection.magnitude > 0)
        {
            // Drift speeds up at 50 until it has covered one collider radius, then slows at 12.5,
            // never going below zero.
            if (horizontalFallDistanceTraveled <= collisionAgent.GetColliderRadius())
            {
                horizontalFallSpeed += fallAcceleration * Time.deltaTime * 2f;
            }
            else
            {
                horizontalFallSpeed = Mathf.Max(0, horizontalFallSpeed - fallAcceleration * Time.deltaTime / 2f);
            }
            horizontalFallDistanceTraveled += horizontalFallSpeed * Time.deltaTime;
            transform.position += horizontalFallDirection * horizontalFallSpeed * Time.deltaTime;
        }

        if(transform.position.y < -3f)
        {
            DieFromFall();
        }
    }

    protected virtual void DieFromFall()
    {
        UnloadForPlay();
    }

    protected virtual void OnUpdate()
    {
        UpdateInvulnerability();
    }

    // Update is called once per frame
    private void Update()
    {
        // Once dead, the unit stops falling and stops calling OnUpdate. Only the death timer
        // advances.
        if(!LoadedForPlay) return;

        if(dead)
        {
            // The death timer is ticked by frame time. The unit unloads
            // when it completes.
            deathTimer.TimerUpdate(Time.deltaTime);
            if(deathTimer.done)
            {
                UnloadForPlay();
            }
            return;
        }
        if (disabled) return;

        CheckForFall();
        if(falling)
        {
            UpdateFall();
            return;
        }

        OnUpdate();
    }

    public void OnCollisionAgentMove()
    {
        hpBar.Follow(this.transform);
    }

    public void AddInvulnerability(float amount)
    {
        // Keeps the longer of the two times rather than adding them. With 0.3 left, adding 0.25
        // keeps 0.3.
        invulnerabilityTime = Mathf.Max(amount, invulnerabilityTime);
    }

    public void Heal(int healing)
    {
        health = Mathf.Min(health + healing, maxHealth);
        hpBar.UpdateVisual(health);
    }

    protected virtual bool OnDamage(int damage, LoseScreen.TextInfo castingMethodText, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType)
    {
        // Velocity is applied before health changes, so knockback lands even on the killing hit.
        collisionAgent.AddVelocity(velocity);

        if (caster != null && caster.isPlayer && canGiveTransferCharge)
        {
            // The charge is capped at the health left. Dealing 5 damage to a unit with 2 health
            // gives 2.
            caster.AddPlayerTransferCharge(Mathf.Min(health, damage), hpBar.fullSprite);
        }

        health -= damage;
        hpBar.UpdateVisual(health);
        if (health <= 0)
        {
            Die();
        }
        return true;
    }

    /// <summary>
    /// Returns true without any effect when the unit is invulnerable or dead. Buffs can change the
    /// damage through ref, in turn. The first buff that returns false stops the chain, and later
    /// buffs and OnDamage are then skipped.
    /// </summary>
    public bool Damage(int damage, LoseScreen.TextInfo castingMethodText, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType damageType = DamageEffect.DamageVisualType.None)
    {
        if (invulnerabilityTime > 0 || dead) return true;

        // Iterates over a copy, so buffs that remove themselves during OnDamage do not break the
        // loop.
        foreach (Buff B in buffs.Values.ToList())
        {
            if (!B.OnDamage(ref damage, castingMethodText, caster, parryable, velocity, damageType))
            {
                return false;
            }
        }

        return OnDamage(damage, castingMethodText, caster, parryable, velocity, damageType);
    }

    public virtual void Die()
    {
        dead = true;
        deathTimer.Activate();
        if(pivotManager != null)
        {
            // Freezes the root on the pivot manager's current rotation and points the leg target
            // in the same direction.
            SetRotation(pivotManager.GetRotation());
            pivotManager.SetLegTargetDirection(pivotManager.GetRotation() * Vector3.forward);
        }
        if(animations != null)
        {
            animations.SwitchTo("Death");
            animations.SwitchTo("Death", false);
        }
    }

    public void AddBuff(Buff B)
    {
        if (!buffs.ContainsKey(B))
        {
            // The first add raises stackCount and sets the holder before OnStart and OnStackAdded.
            // The holder cast throws if this unit is not an ActionUnit.
            buffs.Add(B, B);
            buffs[B].stackCount++;
            buffs[B].holder = (ActionUnit)this;
            buffs[B].OnStart();
            buffs[B].OnStackAdded();
        }
        else
        {
            // Extra stacks stop at maxStackCount. Beyond that, the call does nothing.
            if (buffs[B].stackCount < buffs[B].maxStackCount)
            {
                buffs[B].stackCount++;
                buffs[B].OnStackAdded();
            }
        }
    }

    public bool HasBuff(Buff B)
    {
        return buffs.ContainsKey(B);
    }

    public Buff GetBuff(Buff B)
    {
        if (!buffs.ContainsKey(B))
        {
            return null;
        }
        return buffs[B];
    }

    public void RemoveBuff(Buff B, bool removeAllStacks = false)
    {
        if (!buffs.ContainsKey(B)) return;
        // Without removeAllStacks, the loop runs until the count drops below its starting value,
        // so exactly one stack goes: 3 becomes 2. With removeAllStacks, 3 stacks give three
        // OnStackRemoved calls before OnFinish.
        int tmp = buffs[B].stackCount;
        while ((removeAllStacks && buffs[B].stackCount > 0) || (buffs[B].stackCount >= tmp))
        {
            buffs[B].stackCount--;
            buffs[B].OnStackRemoved();
        }
        if (buffs[B].stackCount <= 0)
        {
            buffs[B].OnFinish();
            buffs.Remove(B);
        }
    }

    public void SetRotation(Quaternion newRotation)
    {
        if(pivotManager != null)
        {
            // Saves the pivot rotations before the root turns and restores them afterward.
            pivotManager.SavePivotRotations();
        }
        transform.rotation = newRotation;
        if (pivotManager != null)
        {
            pivotManager.RestorePivotRotations();
        }
    }

    public bool IsInvulnerable()
    {
        return invulnerabilityTime > 0;
    }

    public CollisionAgent GetCollisionAgent()
    {
        return collisionAgent;
    }

    public bool IsAgainst(Unit U)
    {
        // Compares teams only, so Neutral units count as against both Player and Enemy.
        return team != U.team;
    }

    public void Teleport(Vector3 newPosition)
    {
        transform.position = newPosition;
        // Invokes OnMove first, which moves the HP bar along with the unit, and only then
        // teleports the agent.
        collisionAgent.OnMove.Invoke();
        collisionAgent.Teleport(newPosition);
    }

    public Vector3 Get2DPosition()
    {
        return new Vector3(transform.position.x, 0, transform.position.z);
    }

    public float GetExpectedSpeed()
    {
        // Distance for one frame: speed multiplied by frame time.
        return speed * Time.deltaTime;
    }
}
