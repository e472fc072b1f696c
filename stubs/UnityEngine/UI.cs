// Stands in for the engine's UI widgets (no drawing).
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        [SerializeField]
        Color tint = Color.white;

        /// <summary>
        /// Setting it throws once the widget is destroyed, as the engine does.
        /// </summary>
        public Color color { get => tint; set => tint = destroyed ? throw new System.InvalidOperationException(gameObject.name + " has been destroyed") : value; }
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
