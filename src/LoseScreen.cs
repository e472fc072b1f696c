using UnityEngine;

public static class LoseScreen
{
    /// <summary>
    /// A coloured piece of text, e.g. how a unit was killed.
    /// </summary>
    [System.Serializable]
    public class TextInfo
    {
        public string text;
        public Color color;

        public TextInfo(string text, Color color)
        {
            this.text = text;
            this.color = color;
        }
    }
}
