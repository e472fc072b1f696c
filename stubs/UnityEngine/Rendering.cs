// Stands in for the engine: textures, sprites, materials, renderers and the animator (no drawing).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture };
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) ? (float)v : 0f;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void Clear() => values.Clear();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            foreach (KeyValuePair<string, object> pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }
    }

    public class Renderer : Component
    {
        public Material material;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        /// <summary>
        /// Stores a copy of the block's values; null clears them.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties ?? new MaterialPropertyBlock());
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public struct AnimatorStateInfo
    {
        /// <summary>
        /// Every state lasts 1 s: seconds since the last Play.
        /// </summary>
        public readonly float normalizedTime;

        internal AnimatorStateInfo(float normalizedTime) { this.normalizedTime = normalizedTime; }
    }

    /// <summary>
    /// Keeps the state last played on each layer and its time, and the parameters; triggers stay
    /// set, since there is no state machine to use them.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, string> states = new Dictionary<int, string>();
        readonly Dictionary<int, float> times = new Dictionary<int, float>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>
        /// Layer -1 is taken as layer 0.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            states[Mathf.Max(layer, 0)] = stateName;
            times[Mathf.Max(layer, 0)] = float.IsInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.GetValueOrDefault(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.GetValueOrDefault(name);
        public void SetTrigger(string name) => bools[name] = true;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(times.GetValueOrDefault(layerIndex));
        public bool IsInTransition(int layerIndex) => false;

        /// <summary>
        /// Stand-in only: the state last played on the layer, or null.
        /// </summary>
        public string GetCurrentState(int layer) => states.GetValueOrDefault(layer);

        internal void Advance(float deltaTime)
        {
            foreach (int layer in times.Keys.ToList())
            {
                times[layer] += deltaTime;
            }
        }
    }
}
