/*
 * Holds a color as hue, saturation, value and alpha, and converts implicitly to and from Unity's
 * Color, carrying alpha across unchanged.
 */
using UnityEngine;

public struct ColorHSV
{
    public float h, s, v, a;

    public ColorHSV(float h, float s, float v, float a)
    {
        this.h = h;
        this.s = s;
        this.v = v;
        this.a = a;
    }

    public static implicit operator ColorHSV(Color color)
    {
        ColorHSV hsv = new ColorHSV(0f, 0f, 0f, color.a);
        // RGBToHSV yields no alpha, so the constructor sets it first and only h, s and v are
        // filled here.
        Color.RGBToHSV(color, out hsv.h, out hsv.s, out hsv.v);
        return hsv;
    }

    public static implicit operator Color(ColorHSV hsv)
    {
        Color color = Color.HSVToRGB(hsv.h, hsv.s, hsv.v);
        color.a = hsv.a;
        return color;
    }
}
