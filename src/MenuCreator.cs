/*
 * Spawns one copy of the menu prefab when this object awakes.
 */
using UnityEngine;

public class MenuCreator : MonoBehaviour
{
	/* Prefabs */
    public GameObject menuPrefab;

    private void Awake()
    {
        Object.Instantiate(menuPrefab);
    }
}
