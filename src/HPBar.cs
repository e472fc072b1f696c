using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A unit's health bar: fill = health / max, and a stun display shown for the stun's time.
/// </summary>
public class HPBar : MonoBehaviour
{
    [SerializeField]
    private Image fill;
    [SerializeField]
    private GameObject stun;

    public Sprite fullSprite;

    private int max = 1;
    private float stunTime;

    public void Setup(int max)
    {
        this.max = max;
        UpdateVisual(max);
    }

    public void UpdateVisual(int health)
    {
        fill.fillAmount = (float)health / max;
    }

    public void ShowStun(float seconds)
    {
        stunTime = seconds;
        stun.SetActive(true);
    }

    public void HideStun()
    {
        stunTime = 0f;
        stun.SetActive(false);
    }

    /// <summary>
    /// Places the bar 2 units above the target.
    /// </summary>
    public void Follow(Transform target)
    {
        transform.position = target.position + Vector3.up * 2f;
    }

    private void Update()
    {
        if (stunTime > 0f)
        {
            stunTime -= Time.deltaTime;
            if (stunTime <= 0f)
            {
                HideStun();
            }
        }
    }
}
