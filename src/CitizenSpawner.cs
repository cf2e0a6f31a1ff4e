/*
 * Declares a citizen spawner with a cap, prefab and radius, but its lifecycle and spawning methods
 * have no bodies, so it has no effect at runtime.
 */
using UnityEngine;

using Vector3 = UnityEngine.Vector3;
using Random = UnityEngine.Random;

public class CitizenSpawner : MonoBehaviour
{
    [SerializeField] private int maxCitizens = 5;
    [SerializeField] private Object citizen;
    [SerializeField] private float spawnRadius;
    
    private void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void CreateCitizen()
    {
        
    }

    void DeleteCitizen()
    {
        
    }
}
