/*
 * Runs the title screen: Play fades out the child buttons and the menu music, plays the intro
 * clip, switches to a follow-up clip when it ends, and loads the next scene when that one ends
 * too. Both switches are timed with Invoke delays taken from the clip lengths, so vid.clip and
 * afterPlay must be assigned before PlayGame runs.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using System.Collections;

public class MainMenu : MonoBehaviour
{
    [SerializeField] VideoPlayer vid;
    [SerializeField] VideoClip afterPlay;
    [SerializeField] private AudioSource loopMusic;
    private bool playedFirstVideo = false;
     
    public void ExitGame()
    {
        Application.Quit();
    }
 
    public void PlayGame () 
    {
        DisableButtons();
        StartCoroutine(FadeOutMusic(4f));
        // Looping is turned off so the intro plays once before ChangeClip takes over.
        vid.isLooping = false;
        Invoke(nameof(ChangeClip), (float)vid.clip.length);

        // The scene loads when afterPlay, started by ChangeClip, ends.
        vid.Play();
        // E.g. a 6 s intro and a 3 s follow-up give the clip change at 6 s and the scene change at
        // 9 s.
        Invoke(nameof(ChangeScene), (float)(vid.clip.length + afterPlay.length));
    }

    void ChangeClip()
    {
        vid.clip = afterPlay;
        vid.Play();
    }

    void OnEndVideoReached(VideoPlayer vp)
    {
        // Unsubscribing first means one subscription triggers at most one scene change.
        vid.loopPointReached -= OnEndVideoReached;
        ChangeScene();
    }

    void ChangeScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

    void DisableButtons()
    {
        // Each direct child must carry a CanvasGroup; all fade at once, each in its own coroutine.
        foreach (Transform child in transform)
        {
            StartCoroutine(FadeOut(child.gameObject.GetComponent<CanvasGroup>()));
        }
    }
    
    float fadeDuration = 0.5f;
    
    IEnumerator FadeOut(CanvasGroup canvasGroup)
    {
        float elapsedTime = 0f;
        float startAlpha = canvasGroup.alpha;

        while (elapsedTime < fadeDuration)
        {
            // Alpha is interpolated from its value at the start, so a half-faded group still takes
            // the full half second.
            canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, elapsedTime / fadeDuration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Setting exactly zero covers the last lerp step falling short, and deactivating the group
        // keeps the buttons from taking clicks.
        canvasGroup.alpha = 0f;
        canvasGroup.gameObject.SetActive(false);
    }

    IEnumerator FadeOutMusic(float duration)
    {
        float startVolume = loopMusic.volume;

        // The volume falls from its start to zero over duration seconds.
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            loopMusic.volume = Mathf.Lerp(startVolume, 0f, t / duration);
            yield return null;
        }

        loopMusic.volume = 0f;
    }
}
