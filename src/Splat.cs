/*
 * Pooled ground indicator for an action. Place ties it to an ActionPlacement and a placement
 * function, which it runs again every frame while following. AdvancePhase and AdvanceBasePhase
 * cycle the main sprite and the optional base sprite and then call a hook for subclasses. Flashing
 * moves the color's saturation back and forth. StartFade stops following and lowers alpha until
 * the splat recycles itself, and OnGive resets phase, fade and colors for each reuse.
 */
using UnityEngine;

public class Splat : PooledObject
{
    public delegate Vector3 PlacementDelegate(Vector3 inPos);

    [SerializeField]
    float fadeRate = 2f;
    [SerializeField]
    float backFadeRate = 8f;
    [SerializeField]
    protected SpriteRenderer sr;
    [SerializeField]
    protected SpriteRenderer baseSr;
    [SerializeField]
    protected Sprite[] phaseSprites;
    [SerializeField]
    protected Sprite[] basePhaseSprites;

    protected int PhaseIndex { get; private set; }
    protected int BasePhaseIndex { get; private set; }
    float fadeValue = 1f;
    float backFadeValue = 1f;
    /// <summary>
    /// +1 or -1 while flashing and 0 when off.
    /// </summary>
    float flashDirection;
    float flash;
    float flashSpeed = 1f;
    ColorHSV flashColor;

    ActionPlacement placement;
    bool follow = true;
    bool fade = false;
    PlacementDelegate placementFunc;

    private void Update()
    {
        // Place must run before the first Update, because follow starts true and the delegate is
        // called without a null check.
        if (follow)
        {
            transform.position = placementFunc(placement.GetPosition());
        }

        if (flashDirection != 0)
        {
            // The clamp makes flash land exactly on 0 or 1, which the equality check needs. With
            // flashSpeed 2 and dt 0.1, flash moves 0.2 per frame.
            flash = Mathf.Clamp(flash + flashDirection * flashSpeed * Time.deltaTime, 0f, 1.0f);
            if (flash == 0f || flash == 1f)
            {
                flashDirection = -flashDirection;
            }
            ColorHSV old = sr.color;
            // Hue and value come from flashColor, saturation is scaled by flash, and the current
            // alpha is kept.
            sr.color = new ColorHSV(flashColor.h, flash * flashColor.s, flashColor.v, old.a);
        }

        if (fade)
        {
            fadeValue -= Time.deltaTime * fadeRate;
            sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, fadeValue);
            if (fadeValue <= 0)
            {
                Recycle();
            }
            backFadeValue = Mathf.Max(0f, backFadeValue - Time.deltaTime * backFadeRate);
            // This second write replaces the alpha set above, so the visible alpha follows
            // backFadeValue. Recycling still waits for fadeValue: with the default rates alpha
            // reaches 0 after 0.125 s and the splat is recycled after 0.5 s.
            sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, backFadeValue);
        }
    }

    public override void OnGive()
    {
        base.OnGive();
        fadeValue = 1f;
        backFadeValue = 1f;
        // Pooled splats come back with their old phase, fade and color, so every one of them is
        // reset here.
        PhaseIndex = 0;
        sr.sprite = phaseSprites[PhaseIndex];
        if (baseSr)
        {
            BasePhaseIndex = 0;
            baseSr.sprite = basePhaseSprites[BasePhaseIndex];
        }
        fade = false;
        sr.color = new Color(1, 1, 1, 1);
        if (baseSr)
        {
            baseSr.color = new Color(1, 1, 1, 1);
        }
    }

    public void Place(ActionPlacement placement, PlacementDelegate placementFunc, float scaleFactor)
    {
        this.placementFunc = placementFunc;
        this.placement = placement;
        transform.position = placementFunc(placement.GetPosition());
        transform.rotation = Quaternion.LookRotation(placement.Direction, Vector3.up);
        // Scale is applied only on x and z; y stays 1.
        transform.localScale = new Vector3(scaleFactor, 1, scaleFactor);
        sr.sprite = phaseSprites[0];
        follow = true;
    }

    public void AdvancePhase()
    {
        // With 3 sprites the index goes 0, 1, 2, 0, and wrapping back to 0 also calls
        // OnAdvancePhase.
        PhaseIndex = (PhaseIndex + 1) % phaseSprites.Length;
        sr.sprite = phaseSprites[PhaseIndex];
        OnAdvancePhase();
    }

    public void AdvanceBasePhase()
    {
        if (!baseSr)
        {
            return;
        }
        BasePhaseIndex = (BasePhaseIndex + 1) % basePhaseSprites.Length;
        baseSr.sprite = basePhaseSprites[BasePhaseIndex];
        OnAdvanceBasePhase();
    }

    public virtual void PhaseUpdate(float current, float max)
    {

    }

    protected virtual void OnAdvancePhase()
    {

    }

    protected virtual void OnAdvanceBasePhase()
    {

    }
    
    public void StartFade()
    {
        fade = true;
        follow = false;
        if (baseSr)
        {
            // The base sprite is hidden at once while Update fades the main one.
            baseSr.color = new Color(1, 1, 1, 0);
        }
    }

    public void StartFlashing(float newFlashSpeed, Color newFlashColor)
    {
        flashSpeed = newFlashSpeed;
        flashColor = newFlashColor;
        flash = 0f;
        flashDirection = 1f;
    }

    public void ChangeFlashColor(Color newFlashColor)
    {
        flashColor = newFlashColor;
    }

    public void StopFlashing()
    {
        flash = 0f;
        flashDirection = 0f;
        // Color goes back to white with the current alpha kept.
        sr.color = new Color(1, 1, 1, sr.color.a);
    }

    public void SetSize(float width, float height)
    {
        // SpriteRenderer.size takes effect only in the sliced or tiled draw modes.
        sr.size = new Vector2(width, height);
        if (baseSr)
        {
            baseSr.size = new Vector2(width, height);
        }
    }

    public override void OnRecycle()
    {
        StopFlashing();
    }
}
