using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of a prefab loaded by name; Give hands out an idle (inactive) one, making more
/// when all are out.
/// </summary>
public class ObjectPool<T> where T : PooledObject
{
    private GameObject prefab;
    private List<T> objects = new List<T>();

    public ObjectPool(string prefabName, int count)
    {
        prefab = Resources.Load<GameObject>(prefabName);
        for (int i = 0; i < count; i++)
        {
            Add();
        }
    }

    private T Add()
    {
        T item = Object.Instantiate(prefab).GetComponent<T>();
        objects.Add(item);
        return item;
    }

    public T Give()
    {
        T item = objects.Find(o => !o.gameObject.activeSelf) ?? Add();
        item.gameObject.SetActive(true);
        item.OnGive();
        return item;
    }
}
