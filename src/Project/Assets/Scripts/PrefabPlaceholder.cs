/*
 * Swaps a placeholder for a prefab instance when it wakes. The copy is created at the
 * placeholder's position and moved under the placeholder's own parent. It then gets the configured
 * sorting order and is optionally linked to a parent symptom. Finally it takes the placeholder's
 * slot in renderedParts.gameObjects.
 */
using Spine;
using UnityEngine;

public class PrefabPlaceholder : MonoBehaviour
{
    public  GameObject prefab;

    public  int sortingOrder;
    
    public  RenderedParts renderedParts;

    public  GameObject parentSymptom;
    
    [HideInInspector] public GameObject spawnedPrefab;
    
    public  bool unparentOnCured = true;
    
    void Awake()
    {
        Transform parent = transform.parent;
        spawnedPrefab = Instantiate(prefab, Vector3.zero, Quaternion.identity, transform);
        
        spawnedPrefab.transform.localPosition = Vector3.zero;
        spawnedPrefab.transform.localRotation = Quaternion.identity;
        
        // Created as a child first so that a zero localPosition puts it on the placeholder;
        // setting parent keeps that world position.
        spawnedPrefab.transform.parent = parent;
        
        spawnedPrefab.GetComponent<Renderer>().sortingOrder = sortingOrder;

        if (parentSymptom != null)
        {
            if (prefab.name.Contains("obstacle"))
            {
                spawnedPrefab.GetComponent<ObstacleScript>().parentSymptom = parentSymptom;
            }
        }

        if (!unparentOnCured)
        {
            spawnedPrefab.GetComponent<ObstacleScript>().unparentOnCured = false;
        }
        
        int index = renderedParts.gameObjects.IndexOf(gameObject);
        renderedParts.gameObjects[index] = spawnedPrefab;
    }
}
