/*
 * Singleton UI controller for the main, game, end and store screens. ChangeScreen hides the
 * current screen before showing the chosen one. The class also formats the score and star labels
 * and drives the level-up panel. Awake counts app opens in PlayerPrefs and shows the rate prompt
 * on every third open until the app is marked rated. GainXP animates the XP bar in a coroutine,
 * and LevelUp waits on the shared xpAnimationFinished flag, so it cannot go on until at least one
 * GainXP animation has finished. Star rewards are saved under the "Stars" key, and both star
 * labels are refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreensManager : MonoBehaviour
{
    // for singleton usage
    public static ScreensManager Instance;

    public GameObject endScreen;
    public GameObject gameScreen;
    public GameObject mainScreen;
    public GameObject storeScreen;
    public GameObject rateUsPanel;
    public GameObject levelUpPanel;
    public ScrollRect scroll;

    // text objects
    public Text endScreenScore;
    public Text gameScreenScore;
    public Text endScreenBestScore;
    public Text gameScreenBestScore;
    public Text gameScreenStarText;
    public Text storeScreenStarText;
    public Text levelUpText;
    public Image levelUpFreeImage;
    public Image levelUpFullImage;

    public Sprite[] freeImages;
    public Sprite[] fullImages;

    private GameObject currentScreen;
    /// <summary>
    /// Indexed by level - 1 in LevelUp, so only levels 1 to 4 have a message; any other level
    /// throws IndexOutOfRangeException.
    /// </summary>
    private string[] levelUpTexts =
    {
        "You reached level 2!\nNow you can discard your cards!",
        "You reached level 4!\nNow you can use Joker Card!",
        "You reached level 8!\nNow you can use Flame Card!",
        "You reached level 16!\nWow! Ready for infinite war!"
    };

    /// <summary>
    /// Set false when an XP animation starts and true when it ends; LevelUp polls it every frame.
    /// </summary>
    private bool xpAnimationFinished = false;

    void Awake()
    {
        // A duplicate instance destroys its GameObject at the end of the frame, and the statements
        // below still run for it.
        if (Instance)
            Destroy(gameObject);
        else
            Instance = this;

        // The main screen is tracked as the visible one at launch, because ChangeScreen hides
        // currentScreen first and needs it non-null.
        currentScreen = mainScreen;

        int appOpenCount = PlayerPrefs.GetInt("AppOpenCount", 0);
        appOpenCount++;
        PlayerPrefs.SetInt("AppOpenCount", appOpenCount);

        bool rated = PlayerPrefs.GetInt("AppRated", 0) == 1;
        // The panel shows on the 3rd, 6th, 9th and later such opens, but not on the 4th; after the
        // increment the count is at least 1.
        if (!rated && (appOpenCount % 3 == 0) && appOpenCount > 0)
        {
            rateUsPanel.SetActive(true);
        }
    }

    void Start()
    {
        // Store setup runs before the store screen is deactivated on the next line.
        StoreContent.Instance.Start();
        storeScreen.SetActive(false);
    }

    void Update()
    {
        // On Android the back button reports as KeyCode.Escape, so pressing back quits the app.
        if (Input.GetKeyDown(KeyCode.Escape)) Application.Quit();
    }

    #region UI functions

    public void ChangeScreen(Screens screen)
    {
        currentScreen.SetActive(false);

        // Any other Screens value leaves currentScreen unchanged, so the screen just hidden is
        // shown again.
        switch (screen)
        {
            case Screens.MAIN:
                currentScreen = mainScreen;
                break;
            case Screens.GAME:
                currentScreen = gameScreen;
                break;
            case Screens.END:
                currentScreen = endScreen;
                break;
            case Screens.STORE:
                currentScreen = storeScreen;
                break;
        }

        currentScreen.SetActive(true);
    }

    public void OpenStore()
    {
        ChangeScreen(Screens.STORE);
    }

    public void CloseStore()
    {
        ChangeScreen(Screens.MAIN);
    }

    public void UpdateTexts()
    {
        int score = GameManager.Instance.Score, bestScore = GameManager.Instance.BestScore;

        // Example: 1234567 shows as 1.23M, 15340 as 15.34K and 999 as 999. The decimal separator
        // follows the current culture.
        if (score >= 1000000)
        {
            endScreenScore.text = $"{(score / 1000000.0f).ToString("0.00")}M";
            gameScreenScore.text = $"{(score / 1000000.0f).ToString("0.00")}M";
        }
        else if (score >= 1000)
        {
            endScreenScore.text = $"{(score / 1000.0f).ToString("0.00")}K";
            gameScreenScore.text = $"{(score / 1000.0f).ToString("0.00")}K";
        }
        else
        {
            endScreenScore.text = string.Empty + score;
            gameScreenScore.text = string.Empty + score;
        }

        // Best score uses the same thresholds and format as the score above.
        if (bestScore >= 1000000)
        {
            endScreenBestScore.text = $"{(bestScore / 1000000.0f).ToString("0.00")}M";
            gameScreenBestScore.text = $"{(bestScore / 1000000.0f).ToString("0.00")}M";
        }
        else if (bestScore >= 1000)
        {
            endScreenBestScore.text = $"{(bestScore / 1000.0f).ToString("0.00")}K";
            gameScreenBestScore.text = $"{(bestScore / 1000.0f).ToString("0.00")}K";
        }
        else
        {
            endScreenBestScore.text = string.Empty + bestScore;
            gameScreenBestScore.text = string.Empty + bestScore;
        }
    }

    public void GainXP(float ratio)
    {
        // The fill animates over 0.3 seconds toward ratio. Each call starts its own coroutine, so
        // overlapping calls both write fillAmount.
        StartCoroutine(GainXPAnimation(0.3f, ratio));
    }

    IEnumerator GainXPAnimation(float time, float ratio)
    {
        float timer = 0.0f;
        // The animation starts from the current fill, so a new gain continues from where the bar
        // stands.
        float startFill = levelUpFullImage.fillAmount;
        xpAnimationFinished = false;

        while (timer < time)
        {
            timer += Time.deltaTime;

            // timer / time can pass 1 on the last frame; Mathf.Lerp clamps t, so the fill ends
            // exactly at ratio.
            levelUpFullImage.fillAmount = Mathf.Lerp(startFill, ratio, timer / time);

            yield return null;
        }

        xpAnimationFinished = true;
    }

    /// <summary>
    /// This is a coroutine, so callers must run it through StartCoroutine. It waits until the XP
    /// fill animation has finished, then shows the panel and grants stars.
    /// </summary>
    public IEnumerator LevelUp(int level)
    {
        while (!xpAnimationFinished)
        {
            yield return null;
        }

        levelUpText.text = levelUpTexts[level - 1];
        levelUpPanel.SetActive(true);

        // Resets the bar to empty with the new level's sprites.
        UpdateLevelUp(level, 0.0f);

        // Logs 2 to the power of level; for example, level 3 prints 8.
        print((int)(Mathf.Pow(2, level)));

        // Each level-up grants 2 stars, saves them, refreshes the labels and then shows an
        // interstitial ad.
        GameManager.Instance.Stars += 2;
        PlayerPrefs.SetInt("Stars", GameManager.Instance.Stars);
        ScreensManager.Instance.UpdateStars();
        GameManager.Instance.ShowInterstitialAd();
    }

    /// <summary>
    /// A level-up reward that changes no sprites or fill: 1 star and an interstitial ad.
    /// </summary>
    public void AdditionalLevelUp()
    {
        levelUpPanel.SetActive(true);
        levelUpText.text = "You've passed a level and got 1 Star! You can buy skins from Store!";
        GameManager.Instance.Stars += 1;
        PlayerPrefs.SetInt("Stars", GameManager.Instance.Stars);
        UpdateStars();
        GameManager.Instance.ShowInterstitialAd();
    }

    public void UpdateLevelUp(int level, float ratio)
    {
        // freeImages and fullImages need at least level entries, since level 1 uses index 0.
        levelUpFreeImage.sprite = freeImages[level - 1];
        levelUpFullImage.sprite = fullImages[level - 1];
        levelUpFullImage.fillAmount = ratio;
    }

    public void UpdateLevelUpRatio(float ratio)
    {
        levelUpFullImage.fillAmount = ratio;
    }

    public void RateApp()
    {
        // Every call awards 5 stars. Setting AppRated to 1 stops Awake from showing the prompt
        // again.
        Application.OpenURL("market://details?id=com.solitaire.twenty48");
        rateUsPanel.SetActive(false);

        GameManager.Instance.Stars += 5;

        PlayerPrefs.SetInt("Stars", GameManager.Instance.Stars);
        UpdateStars();
        PlayerPrefs.SetInt("AppRated", 1);
    }

    /// <summary>
    /// Same store link and rated flag as RateApp, but this grants no stars and leaves the rate
    /// panel untouched.
    /// </summary>
    public void RateAppMain()
    {
        Application.OpenURL("market://details?id=com.solitaire.twenty48");
        PlayerPrefs.SetInt("AppRated", 1);
    }

    public void UpdateStars()
    {
        // Concatenating with string.Empty turns the integer count into text.
        gameScreenStarText.text = string.Empty + GameManager.Instance.Stars;
        storeScreenStarText.text = string.Empty + GameManager.Instance.Stars;
    }

    #endregion
}

/// <summary>
/// Screen ids accepted by ChangeScreen.
/// </summary>
[System.Serializable]
public enum Screens
{
    MAIN, GAME, END, STORE
}
