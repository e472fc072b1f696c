/*
 * Sets the fill of a cooldown overlay image to a given ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityIcon : MonoBehaviour
{
    [SerializeField]
    Image cooldown;

    public void UpdateFill(float ratio)
    {
        cooldown.fillAmount = ratio;
    }
}
