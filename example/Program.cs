using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The console start: two fighters, each driven by its own AI, fight in the arena; what happens
/// is printed with the game time.
/// </summary>
public static class Program
{
    static string[] actionFields = { "PrimaryAction", "PrimaryCombo", "SecondaryAction", "SecondaryCombo", "PrimaryChargedAction", "SecondaryChargedCombo" };

    class Fighter
    {
        public ActionUnit unit;
        public string name;
        public Action action;
        public int health, potatoBuffs;
        public bool fell, dead;
        public DelegateBasedBuff hitLog;
    }

    static Dictionary<ActionUnit, Fighter> fighters = new Dictionary<ActionUnit, Fighter>();

    public static int Main(string[] args)
    {
        float seconds = 60;
        if (args.Length < 2 || args.Length > 3 || !args.Take(2).All(Scene.Fighters.Contains)
            || args.Length == 3 && !float.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
        {
            Console.WriteLine("usage: dotnet run --project example -- <fighter> <fighter> [seconds]  (fighters: " + string.Join(", ", Scene.Fighters) + ")");
            return 1;
        }
        EngineLoop.Reset();
        Scene.Build();
        Add(args[0], Unit.Team.Player, -3);
        Add(args[1], Unit.Team.Enemy, 3);
        Dictionary<Potato, bool> potatoes = new Dictionary<Potato, bool>();
        while (Time.time < seconds && fighters.Values.All(f => f.unit.LoadedForPlay && !f.unit.dead))
        {
            EngineLoop.RunFrame();
            foreach (Fighter f in fighters.Values)
            {
                Watch(f);
            }
            Potato[] live = Object.FindObjectsOfType<Potato>().Where(p => p.LoadedForPlay).ToArray();
            foreach (Potato p in live.Where(p => !potatoes.ContainsKey(p)))
            {
                Log($"a potato appears at ({p.transform.position.x:F1}, {p.transform.position.z:F1})");
                potatoes[p] = false;
            }
            foreach (Potato p in live.Where(p => !potatoes[p] && p.GetComponent<Missile>().enabled))
            {
                Log($"{Name(p.GetComponent<Missile>().caster)} launches a potato");
                potatoes[p] = true;
            }
            foreach (Potato p in potatoes.Keys.Except(live).ToList())
            {
                Log("a potato is gone");
                potatoes.Remove(p);
            }
        }
        Fighter[] standing = fighters.Values.Where(f => f.unit.LoadedForPlay && !f.unit.dead).ToArray();
        Log(standing.Length == fighters.Count ? "time out" : standing.Length == 0 ? "no one is left" : standing[0].name + " wins");
        return 0;
    }

    static void Add(string name, Unit.Team team, float x)
    {
        ActionUnit unit = Scene.Spawn(name, team, new Vector3(x, 0, 0));
        unit.actionFacing = new Vector3(-Mathf.Sign(x), 0, 0);
        unit.pivotManagerRotation = Quaternion.LookRotation(unit.actionFacing);
        Fighter f = new Fighter { unit = unit, name = $"{name} ({team})", health = Health(unit) };
        f.hitLog = new DelegateBasedBuff(1)
        {
            OnDamageDelegate = (int stacks, ref int damage, LoseScreen.TextInfo method, ActionUnit caster, IParryable parryable, Vector3 velocity, DamageEffect.DamageVisualType type) =>
            {
                Log($"{Name(caster)} {(damage > 0 ? "hits " + f.name + " for " + damage : "pushes " + f.name)}" + (method == null ? "" : $" ({method.text})"));
                return true;
            }
        };
        fighters[unit] = f;
        Log($"{f.name} enters at x = {x}");
    }

    static void Watch(Fighter f)
    {
        ActionUnit u = f.unit;
        if (u.LoadedForPlay && !u.HasBuff(f.hitLog))
        {
            u.AddBuff(f.hitLog);
        }
        if (u.CurrentAction != f.action && u.CurrentAction != null)
        {
            Log($"{f.name} starts {actionFields.First(n => Scene.Get(u, n) == u.CurrentAction)}");
        }
        f.action = u.CurrentAction;
        int health = Health(u);
        if (health != f.health)
        {
            Log($"{f.name} {(health < f.health ? "takes " + (f.health - health) + " damage" : "heals " + (health - f.health))}, health {health}");
            f.health = health;
        }
        int stacks = u.GetBuff(new PotatoBuff())?.stackCount ?? 0;
        if (stacks != f.potatoBuffs)
        {
            Log($"{f.name} {(stacks > f.potatoBuffs ? "gains" : "loses")} potato buff, {stacks} stack(s)");
            f.potatoBuffs = stacks;
        }
        if (!f.fell && u.transform.position.y < 0)
        {
            Log($"{f.name} falls off the arena");
            f.fell = true;
        }
        if (!f.dead && u.dead)
        {
            Log($"{f.name} dies");
            f.dead = true;
        }
    }

    static int Health(Unit u)
    {
        return (int)Scene.Get(u, "health");
    }

    static string Name(ActionUnit caster)
    {
        return caster == null ? "something" : fighters.TryGetValue(caster, out Fighter f) ? f.name : caster.name;
    }

    static void Log(string text)
    {
        Console.WriteLine($"[{Time.time,6:F2}s] {text}");
    }
}
