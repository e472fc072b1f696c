/*
 * Keeps UI indicator squares in a static map by string ID, so any code can switch one between its
 * on and off colors through that ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugSquare : MonoBehaviour
{
    [SerializeField]
    Image image;
    [SerializeField]
    Color offColor;
    [SerializeField]
    Color onColor;
    [SerializeField]
    string ID;

    static Dictionary<string, DebugSquare> instances = new Dictionary<string, DebugSquare>();

    public void Awake()
    {
        // A later square with the same ID replaces the earlier entry.
        instances[ID] = this;
    }

    public void OnDestroy()
    {
        // The entry is removed only if it still points to this square, so destroying a square that
        // was replaced keeps its replacement registered.
        if (instances.TryGetValue(ID, out DebugSquare square) && square == this)
        {
            instances.Remove(ID);
        }
    }

    public static void UpdateValue(string targetID, bool newValue)
    {
        // Unknown IDs are ignored.
        if (!instances.ContainsKey(targetID))
        {
            return;
        }
        DebugSquare i = instances[targetID];
        i.image.color = newValue ? i.onColor : i.offColor;
    }
}
