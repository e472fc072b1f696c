// Stands in for the engine's UI widgets (no drawing).
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        [SerializeField]
        float fill = 1f;

        /// <summary>
        /// Clamped to 0..1.
        /// </summary>
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Text : Graphic
    {
        public string text = "";
    }
}
