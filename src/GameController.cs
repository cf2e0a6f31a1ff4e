/*
 * Runs one round: it spawns citizens, counts how many the player has marked, and drains a frenzy
 * timer that runs faster as terror grows, returning to the previous scene when it empties or on
 * Escape. PlayerControl reports a stab through DetectCitizenSmile, which marks one citizen in
 * reach and scores it; each score raises terror and every fifth refills frenzy. Citizens call
 * DeleteCitizen at a despawner, and a replacement is spawned each time, so the population stays
 * constant.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public sealed class GameController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI smilesScoreText;
    [SerializeField] private TextMeshProUGUI terrorScoreText;
    [SerializeField] private Image frenzyBar;
    [SerializeField] private float maxFrenzy = 120;
    private float maxTerrorLevel = 1f;

    private float frenzyLeft;
    
    [Header("Citizen/MapSettings")]
    [SerializeField] private CitizenControl[] citizenPrefab;

    [SerializeField] private int countOfCitizesToSpawn = 6;
    [SerializeField] private float mapSize = 4;

    /// <summary>
    /// Public so each CitizenControl can pick the nearest exit once it is marked.
    /// </summary>
    [SerializeField] public GameObject[] despawners;
    

    private readonly List<CitizenControl> spawnedCitizens = new List<CitizenControl>();

    private int smilingCount = 0;

    private float terrorLevel;
    
    public IReadOnlyList<CitizenControl> SpawnedCitizens => spawnedCitizens;
    // Start is called before the first frame update
    void Start()
    {
        smilingCount = 0;
        terrorLevel = 0f;
        // This resets maxFrenzy to 120 whatever value is set on the component.
        maxFrenzy = 120f;
        smilesScoreText.text = smilingCount.ToString();
        terrorScoreText.text = "Terror: " + terrorLevel.ToString();
        frenzyLeft = maxFrenzy;
        SpawnCitizens(countOfCitizesToSpawn);
    }

    // Update is called once per frame
    void Update()
    {
        smilesScoreText.text = smilingCount.ToString();
        terrorScoreText.text = "Terror: " + terrorLevel.ToString();
        if (frenzyLeft > 0f)
        {
            // Frenzy drains by frame time plus a tenth of terror per frame; e.g. terror 0.05 at 60
            // fps removes 0.005 per frame, an extra 0.3 per second.
            frenzyLeft -= (Time.deltaTime + terrorLevel / 10);
            // The bar fills from 1 at full frenzy down to 0.
            frenzyBar.fillAmount = frenzyLeft / maxFrenzy;
        }
        else
        {
            ReturnToMenu();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ReturnToMenu();
        }
    }

    public bool DetectCitizenSmile(Vector3 worldPos, float citizenDetectionRadius)
    {
        // At most one citizen is marked per call, the first unmarked one in spawn order within the
        // radius; true tells the caller to play the stab feedback.
        foreach (var citizen in spawnedCitizens)
        {
            if (Vector3.Distance(citizen.CitizenPosition, worldPos) <= citizenDetectionRadius)
            {
                if (!citizen.IsSmiling)
                {
                    citizen.MakeSmile();
                    AddSmile();
                    return true;
                }
            }
        }
        
        return false;
    }

    private void SpawnCitizens(int count, bool despawnCitizens = true)
    {
        if (despawnCitizens)
        {
            DespawnCitizens();
        }

        for (int i = 0; i < count; i++)
        {
            // Integer Range gives 0 or 1, so only the first two prefabs are used, and index 1
            // makes the citizen female.
            int index = Random.Range(0, 2);
            
            var citizen = Instantiate(citizenPrefab[index].gameObject).GetComponent<CitizenControl>();
            citizen.SpawnCitizen(mapSize, this, index == 1);
            spawnedCitizens.Add(citizen);
        }
    }

    private void RespawnCitizen()
    {
        int index = Random.Range(0, 2);
            
        var citizen = Instantiate(citizenPrefab[index].gameObject).GetComponent<CitizenControl>();
        citizen.SpawnCitizen(mapSize, this, index == 1);
        spawnedCitizens.Add(citizen);
    }
    
    private void DespawnCitizens()
    {
        if (spawnedCitizens.Count == 0)
        {
            return;
        }
        
        // Walking backwards and skipping null entries tolerates citizens already destroyed
        // elsewhere; the list is cleared only once all have been destroyed.
        for (var i = spawnedCitizens.Count - 1; i >= 0; i--)
        {
            if (spawnedCitizens[i] != null)
            {
                Destroy(spawnedCitizens[i].gameObject);
            }
        }
        
        spawnedCitizens.Clear();
    }

    public void DeleteCitizen(CitizenControl citizen)
    {
        var index = spawnedCitizens.IndexOf(citizen);
        if (spawnedCitizens[index] != null)
        {
            var citizenToDel = spawnedCitizens[index];
            Destroy(citizenToDel.gameObject);
            // Removing before respawning keeps the list count equal to the number of living
            // citizens.
            spawnedCitizens.Remove(citizenToDel);
            RespawnCitizen();
        }
    }

    private void ReturnToMenu()
    {
        // Loads the scene one build index before the active one, the reverse of MainMenu's step to
        // the next index.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex - 1);
    }

    public void AddSmile()
    {
        smilingCount++;
        addTerror();
        // Frenzy is refilled at smiles 5, 10, 15 and so on.
        if (smilingCount % 5 == 0)
        {
            addFrenzy();
        }
    }
    
    void addTerror()
    {
        // Each smile adds 0.005 terror, which speeds up the frenzy drain and, through
        // PlayerControl.UpdateSpeed, the player.
        terrorLevel += 0.005f;
    }

    void addFrenzy()
    {
        // Adds 60 capped at maxFrenzy; e.g. 80 left out of 120 becomes 120, not 140.
        if (frenzyLeft + 60f > maxFrenzy)
        {
            frenzyLeft = maxFrenzy;
            return;
        }
        frenzyLeft += 60f;
    }

    public float GetTerror()
    {
        return terrorLevel;
    }
}
