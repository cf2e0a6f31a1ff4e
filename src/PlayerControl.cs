/*
 * Controls the player: left clicks send its NavMeshAgent to the clicked surface, E stabs a nearby
 * citizen through GameController, and F casts the current perk once the charge time has passed.
 * Each frame it compares GameController's terror with its own copy and raises the agent's speed by
 * the difference.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class PlayerControl : MonoBehaviour
{
    [SerializeField] private NavMeshAgent _agent;
    [SerializeField] private GameController gamecontroller;
    [SerializeField] private float citizenDetectionRadius = 2f;
    [SerializeField] private AudioSource randomSound;
    [SerializeField] private AudioClip[] voiceLines;
    [SerializeField] private AudioClip[] afterKill;
    [SerializeField] private AudioClip knifeStab;
    [SerializeField] private AudioClip confettiSound;
    
    enum Perks
    {
        confetti,
        wig,
        instaCast,
        smileRush
    
    }

    private Perks chosenPower;
    private bool canCast = true;
    [SerializeField] float chargeTime = 10f;
    private float castTimeStamp;
    private Animator animator;
        
    private float terrorLevel;
    void Start()
    {
        terrorLevel = 0;
        _agent.speed = 5f;
        // canCast starts true, so the first cast is available at once; the stamp matters only
        // after a cast.
        castTimeStamp = Time.deltaTime;
        animator = GetComponent<Animator>();
        ChooseNewPerk();
        PlayRandomLine();
    }

    // Update is called once per frame
    void Update()
    {
        // Exact comparison works because terrorLevel is copied from GetTerror, so speed changes
        // only on frames where terror moved.
        if (gamecontroller.GetTerror() != terrorLevel)
        {
            UpdateSpeed(gamecontroller.GetTerror());
        }
        
        if (Input.GetMouseButtonDown(0))
        {
            Ray clickRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(clickRay, out RaycastHit hit))
            {
                _agent.SetDestination(hit.point);
                animator.SetBool("IsMoving", true);
            }
        }
        
        // Checking pathPending keeps a freshly requested path, whose distance is not yet computed,
        // from stopping the walk animation.
        if (!_agent.pathPending && _agent.remainingDistance == 0)
        {
            animator.SetBool("IsMoving", false);
        }
        
        // The stab sound and animation play only when GameController reports that a citizen was
        // marked.
        if (Input.GetKeyDown(KeyCode.E) && gamecontroller.DetectCitizenSmile(transform.position, citizenDetectionRadius))
        {
            animator.SetTrigger("Cut");
            randomSound.clip = knifeStab;
            randomSound.volume = 0.2f;
            randomSound.Play();
        }

        // Charge is measured from the last cast; e.g. a cast at 12 s with chargeTime 10 enables
        // casting again at 22 s.
        if (Time.time - castTimeStamp >= chargeTime)
        {
            canCast = true;
        }


        // Only the confetti perk has an action; any other perk leaves F with no effect.
        if (Input.GetKeyDown(KeyCode.F) && canCast)
        {
            if (chosenPower == Perks.confetti)
            {
                UseConfetti();
            }
        }
    }

    void UseConfetti()
    {
        randomSound.clip = confettiSound;
        randomSound.volume = 1f;
        randomSound.Play();
        ChooseNewPerk();
        canCast = false;
        castTimeStamp = Time.time;
    }

    void ChooseNewPerk()
    {
        // Integer Range(0, 1) always returns 0, so the chosen perk is always confetti.
        chosenPower = (Perks)UnityEngine.Random.Range(0, 1);
    }
    
    public void PlayRandomLine()
    {
        randomSound.clip = voiceLines[UnityEngine.Random.Range(0, voiceLines.Length)];
        randomSound.Play();
    }

    public bool CanCast()
    {
        return canCast;
    }

    public bool IsFreeCast()
    {
        return chosenPower == Perks.instaCast;
    }

    public void UpdateSpeed(float amount)
    {
        // Adds the change in terror since the last call, so speed tracks the terror level;
        // e.g. terror 0.005 then 0.01 adds 0.01 in total.
        _agent.speed += amount - terrorLevel;
        terrorLevel = amount;
    }
}
