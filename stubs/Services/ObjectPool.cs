// Stand-in for the pooling helper's extension methods (CreatePool/Spawn/Recycle on GameObject): inactive copies
// of each prefab wait under one inactive "ObjectPool" object of the scene; Spawn activates one (placed or
// parented) or makes one more, Recycle deactivates it and returns it; an object no pool made is destroyed.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolExtensions
{
    static readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);
    static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);
    static GameObject root;

    static ObjectPoolExtensions() { EngineLoop.Cleared += () => { pools.Clear(); prefabOf.Clear(); root = null; }; }

    static Transform Root
    {
        get
        {
            if (root == null)
            {
                if ((object)root != null)
                {
                    pools.Clear();
                    foreach (GameObject dead in new List<GameObject>(prefabOf.Keys)) if (dead == null) prefabOf.Remove(dead);
                }
                root = new GameObject("ObjectPool");
                root.SetActive(false);
            }
            return root.transform;
        }
    }

    static List<GameObject> Pool(GameObject prefab)
    {
        if (root == null) _ = Root;
        List<GameObject> list;
        if (!pools.TryGetValue(prefab, out list)) pools[prefab] = list = new List<GameObject>();
        return list;
    }

    static GameObject MakeCopy(GameObject prefab)
    {
        GameObject copy = Object.Instantiate(prefab, Root);
        copy.SetActive(false);
        prefabOf[copy] = prefab;
        return copy;
    }

    public static void CreatePool(this GameObject prefab, int initialPoolSize)
    {
        if (prefab == null || pools.ContainsKey(prefab) && root != null) return;
        List<GameObject> list = Pool(prefab);
        for (int i = 0; i < initialPoolSize; i++) list.Add(MakeCopy(prefab));
    }

    public static GameObject Spawn(this GameObject prefab, Transform parent) { return Take(prefab, parent, false, Vector3.zero, Quaternion.identity); }
    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation) { return Take(prefab, null, true, position, rotation); }

    static GameObject Take(GameObject prefab, Transform parent, bool place, Vector3 position, Quaternion rotation)
    {
        List<GameObject> list = Pool(prefab);
        GameObject obj = null;
        while (obj == null && list.Count > 0)
        {
            obj = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }
        if (obj == null) obj = MakeCopy(prefab);
        Transform t = obj.transform, p = prefab.transform;
        t.SetParent(parent, false);
        t.localPosition = p.localPosition;
        t.localRotation = p.localRotation;
        t.localScale = p.localScale;
        if (place)
        {
            t.position = position;
            t.rotation = rotation;
        }
        obj.SetActive(true);
        return obj;
    }

    public static void Recycle(this GameObject obj)
    {
        if (obj == null) return;
        GameObject prefab;
        if (!prefabOf.TryGetValue(obj, out prefab) || prefab == null)
        {
            prefabOf.Remove(obj);
            Object.Destroy(obj);
            return;
        }
        List<GameObject> list = Pool(prefab);
        if (list.Contains(obj)) return;
        obj.SetActive(false);
        obj.transform.SetParent(Root, false);
        list.Add(obj);
    }
}
