/*
 * Shows one bar per strategy of a unit's Behavior AI and refreshes every bar each frame from that
 * behavior's latest scores. SetTarget finds the Behavior inside the unit's eased input source. It
 * then resizes the bar list to the strategy count, reusing bars it already has, and spreads them
 * evenly across the panel. Update writes scores[i] into bars[i], so the score array must be at
 * least as long as the bar list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AITracker : MonoBehaviour
{
    public static AITracker instance;

    [SerializeField]
    GameObject barPrefab;
    List<AITrackerBar> bars = new List<AITrackerBar>();
    Behavior currentBehavior;

    [SerializeField]
    Color[] colors;

    [SerializeField]
    RectTransform rt;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (currentBehavior == null)
        {
            return;
        }
        float[] scores = currentBehavior.GetLastScores();
        if (scores == null)
        {
            return;
        }
        // The index of each bar matches the index of its strategy, which SetTarget sets up from
        // GetStrategies.
        for (int i = 0; i < bars.Count; ++i)
        {
            bars[i].UpdateValue(scores[i]);
        }
    }

    public void SetTarget(ActionUnit unit)
    {
        InputSource source = unit.GetAI();
        // If the unit's AI is not an eased source that wraps a Behavior, the tracker keeps its
        // previous target and bars.
        if (!(source is EasedInputSource))
        {
            return;
        }
        EasedInputSource easedSource = (EasedInputSource)source;

        if (!(easedSource.GetBaseInput() is Behavior))
        {
            return;
        }
        Behavior behavior = (Behavior)easedSource.GetBaseInput();
        if (behavior == null)
        {
            return;
        }
        currentBehavior = behavior;

        Strategy[] strategies = currentBehavior.GetStrategies();
        int count = strategies.Length;
        // Extra bars are trimmed from the end so that RemoveAt never shifts an index the loop
        // still has to visit.
        for (int i = bars.Count - 1; i >= count; --i)
        {
            Destroy(bars[i].gameObject);
            bars.RemoveAt(i);
        }
        for (int i = 0; i < count; ++i)
        {
            if (i >= bars.Count)
            {
                bars.Add(Instantiate(barPrefab).GetComponent<AITrackerBar>());
            }
            bars[i].SetColor(colors[i % colors.Length]);
            bars[i].SetScale(new Vector2(rt.sizeDelta.x / count, rt.sizeDelta.y - 100f));
            bars[i].SetTitleText(strategies[i].name);
            bars[i].transform.SetParent(transform, false);
            // Bar centers are spaced evenly, for example width 400 and 4 bars give centers at
            // -150, -50, 50 and 150, each bar 100 wide; the -50 on y pairs with the 100 taken off
            // the height in SetScale.
            bars[i].transform.localPosition = new Vector3(-rt.sizeDelta.x / 2 + (i + .5f) * rt.sizeDelta.x / count, -50f, 0);
        }
    }
}
