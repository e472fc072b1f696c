/*
 * Plays a short hit animation on the visual transform, offsetting its scale or position from rest
 * values and restoring them when done. OnFirstTimeLoadForPlay must run before any Play or
 * OnLoadForPlay, since until then the rest scale and position are zero vectors. Update advances
 * the animation only while the unit is loaded for play.
 */
using UnityEngine;

/// <summary>
/// Hit visuals on a unit's visual transform: Squish (a scale squash and back) and Knockup (a hop
/// up and back down).
/// </summary>
public class TransformAnimations : MonoBehaviour
{
    private const float squishTime = 0.2f;
    private const float squishAmount = 0.3f;
    private const float knockupTime = 0.4f;
    private const float knockupHeight = 0.75f;

    [SerializeField]
    private Transform visual;

    private Unit unit;
    private Vector3 restScale;
    private Vector3 restPosition;
    private DamageEffect.DamageVisualType playing;
    private float time;

    public void OnFirstTimeLoadForPlay()
    {
        restScale = visual.localScale;
        restPosition = visual.localPosition;
    }

    public void SetParent(Unit unit)
    {
        this.unit = unit;
    }

    public void OnLoadForPlay()
    {
        playing = DamageEffect.DamageVisualType.None;
        visual.localScale = restScale;
        visual.localPosition = restPosition;
    }

    public void Play(DamageEffect.DamageVisualType type)
    {
        if (type != DamageEffect.DamageVisualType.None)
        {
            // Snaps the visual back to rest first, so a new hit during an animation starts from
            // rest instead of stacking offsets.
            OnLoadForPlay();
            playing = type;
            time = 0f;
        }
    }

    private void Update()
    {
        if (playing == DamageEffect.DamageVisualType.None || !unit.LoadedForPlay)
        {
            return;
        }
        time += Time.deltaTime;
        float length = playing == DamageEffect.DamageVisualType.Squish ? squishTime : knockupTime;
        // Ending through OnLoadForPlay restores rest and sets playing to None, which stops later
        // updates.
        if (time >= length)
        {
            OnLoadForPlay();
            return;
        }
        // 0 -> 1 -> 0 over the animation's length.
        float curve = Mathf.Sin(Mathf.PI * time / length);
        if (playing == DamageEffect.DamageVisualType.Squish)
        {
            float squash = squishAmount * curve;
            // Width and depth grow as height shrinks; at the peak (curve 1) the scale is 1.3, 0.7
            // and 1.3 times rest.
            visual.localScale = new Vector3(restScale.x * (1f + squash), restScale.y * (1f - squash), restScale.z * (1f + squash));
        }
        else
        {
            // At 0.2 s, half of knockupTime, the visual is 0.75 above rest.
            visual.localPosition = restPosition + Vector3.up * knockupHeight * curve;
        }
    }
}
