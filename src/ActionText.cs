/*
 * Holds the text the lose screen shows for a unit: its kill name, plus the caster and method that
 * caused its death. LoadActionText stamps each action that exists on the parent with its
 * configured label, all in one shared color, so it has to run after those actions are assigned.
 * SetDeathInfo records the cause of death, either from raw strings and colors or from TextInfo
 * values that are already built.
 */
using UnityEngine;

public class ActionText : MonoBehaviour
{
    [SerializeField]
    public LoseScreen.TextInfo killNameInfo;

    /// <summary>
    /// These fields are not saved with the object; they hold only what SetDeathInfo writes at run
    /// time.
    /// </summary>
    [System.NonSerialized]
    public LoseScreen.TextInfo
        causeOfDeathCasterInfo,
        causeOfDeathMethodInfo;

    [SerializeField]
    string
        primaryActionString,
        secondaryActionString,
        primaryComboString,
        secondaryComboString,
        primaryChargedActionString,
        secondaryChargedComboString;

    [SerializeField]
    Color actionTextColor;

    public void LoadActionText(ActionUnit parent)
    {
        // Each action slot is checked on its own, so a unit that lacks, for example, a charged
        // action just gets no label for it.
        if (parent.PrimaryAction != null)
        {
            parent.PrimaryAction.killMethodInfo = new LoseScreen.TextInfo(primaryActionString, actionTextColor);
        }
        if (parent.SecondaryAction != null)
        {
            parent.SecondaryAction.killMethodInfo = new LoseScreen.TextInfo(secondaryActionString, actionTextColor);
        }
        if (parent.PrimaryCombo != null)
        {
            parent.PrimaryCombo.killMethodInfo = new LoseScreen.TextInfo(primaryComboString, actionTextColor);
        }
        if (parent.SecondaryCombo != null)
        {
            parent.SecondaryCombo.killMethodInfo = new LoseScreen.TextInfo(secondaryComboString, actionTextColor);
        }
        if (parent.PrimaryChargedAction != null)
        {
            parent.PrimaryChargedAction.killMethodInfo = new LoseScreen.TextInfo(primaryChargedActionString, actionTextColor);
        }
        if (parent.SecondaryChargedCombo != null)
        {
            parent.SecondaryChargedCombo.killMethodInfo = new LoseScreen.TextInfo(secondaryChargedComboString, actionTextColor);
        }
    }

    public void SetDeathInfo(string causeOfDeathCaster, string causeOfDeathAction, Color causeOfDeathCasterColor, Color causeOfDeathActionColor)
    {
        causeOfDeathCasterInfo = new LoseScreen.TextInfo(causeOfDeathCaster, causeOfDeathCasterColor);
        causeOfDeathMethodInfo = new LoseScreen.TextInfo(causeOfDeathAction, causeOfDeathActionColor);
    }

    /// <summary>
    /// The parameters shadow the fields of the same names, so the assignments below need the this
    /// qualifier.
    /// </summary>
    public void SetDeathInfo(LoseScreen.TextInfo causeOfDeathCasterInfo, LoseScreen.TextInfo causeOfDeathMethodInfo)
    {
        this.causeOfDeathCasterInfo = causeOfDeathCasterInfo;
        this.causeOfDeathMethodInfo = causeOfDeathMethodInfo;
    }
}
