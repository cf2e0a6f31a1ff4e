/*
 * Drives one citizen: it wanders to random NavMesh points until the player marks it, then screams,
 * shows a mask on its head and walks to the nearest despawner, where GameController removes it.
 * SpawnCitizen must run right after instantiation, since it supplies the GameController that
 * Update and GoToEdge rely on and places the agent on the mesh.
 */
using UnityEngine;
using UnityEngine.AI;

public sealed class CitizenControl : MonoBehaviour
{
    [SerializeField] private float moveRange = 20f;
    [SerializeField] private NavMeshAgent navAgent;
    [SerializeField] private AudioSource myAudioSrc;
    [SerializeField] private AudioClip[] screams;
    [SerializeField] private AudioClip womanScream;

    private GameController gamecontroller;
    private bool isFemale = true;
    private Animator animator;
    private float animStart;
    private float animTime = 2;
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, moveRange);
    }
    
    public Vector3 CitizenPosition => transform.position;
    
    public bool IsSmiling { get; private set; }
    
    private void Start()
    {
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        // The walk animation switches off whenever the agent reports no distance left, whether
        // wandering or fleeing.
        if (navAgent.remainingDistance == 0)
        {
            animator.SetBool("IsMoving", false);
        }
        if (IsSmiling)
        {
            // A marked citizen stops picking wander points; once it reaches its despawner,
            // GameController destroys it and spawns a replacement.
            if (navAgent.remainingDistance == 0)
            {
                gamecontroller.DeleteCitizen(this);
            }

            return;
        }
        // A new wander target is picked only within stopping distance; if sampling fails, it
        // simply tries again next frame.
        if (navAgent.remainingDistance <= navAgent.stoppingDistance)
            if (RandomPoint(moveRange, out var point))
            {
                navAgent.SetDestination(point);
                animator.SetBool("IsMoving", true);
            }
    }

    public void SpawnCitizen(float mapSize, GameController gamecontroller, bool isFemale)
    {
        this.gamecontroller = gamecontroller;
        this.isFemale = isFemale;
        // When sampling finds no NavMesh point, RandomPoint yields Vector3.zero, so the citizen
        // starts at the world origin.
        RandomPoint(mapSize, out var point);
        transform.position = point;
        // Warp moves the agent's own simulated position to the point as well, which changing the
        // transform alone does not do.
        navAgent.Warp(point);
    }

    public void MakeSmile()
    {
        PlayRandomScream();
        animator.SetTrigger("Hurt");
        animStart = Time.time;
        IsSmiling = true;
        // The mask is found by a fixed path through the rig's bones, so renaming or re-parenting
        // any of them breaks this lookup.
        Transform mask = transform.Find("metarig/Base/PelvisCont/Pelvis/Spine/Chest/Neck/Head/Mask");
        mask.gameObject.SetActive(true);
        GoToEdge();
    }

    void GoToEdge()
    {
        // Only despawners closer than 100 units qualify; if none does, closestDespawner stays
        // null.
        float minDist = 100f;
        GameObject closestDespawner = null;
        foreach (GameObject despawner in gamecontroller.despawners)
        {
            if (Vector3.Distance(despawner.transform.position, transform.position) < minDist)
            {
                minDist = Vector3.Distance(despawner.transform.position, transform.position);
                closestDespawner = despawner;
            } 
        }
        
        navAgent.SetDestination(closestDespawner.transform.position);
    }

    public void PlayRandomScream()
    {
        // Female citizens always get the single woman's scream; the others pick from screams at
        // random.
        if (isFemale)
        {
            myAudioSrc.clip = womanScream;
            myAudioSrc.Play();
            return;
        }
        
        // Integer Random.Range excludes its upper bound, so every index from 0 to Length - 1 can
        // be chosen.
        myAudioSrc.clip = screams[	Random.Range(0, screams.Length)];
        myAudioSrc.Play();
    }
    
  
    private bool RandomPoint(float range, out Vector3 result)
    {
        // x and z come from two separate unit-circle samples scaled by range, so the candidate
        // lies in a square of side 2 * range around the world origin, not around the citizen, with
        // height between 0 and range.
        Vector3 spawnArea = new Vector3(Random.insideUnitCircle.x, Random.Range(0, 1f), Random.insideUnitCircle.y) * range;
        // SamplePosition snaps to the nearest point on any NavMesh area within range of the
        // candidate.
        if (NavMesh.SamplePosition(spawnArea, out var hit, range, NavMesh.AllAreas))
        {
            result = hit.position;
            return true;
        }
		
        result = Vector3.zero;
        return false;
    }
}
