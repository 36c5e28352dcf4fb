/*
 * Runs a card-merging game in which a current card and a preview card wait at two start places,
 * and the player drops the current card onto one of four piles. When the dropped card equals the
 * top card of a pile, the two merge into their double, and the merge keeps chaining down the pile.
 * DropToPile does the merging, scoring, experience and level checks, then calls CreateNewCard,
 * which promotes the preview card and rolls a new one from a value range that widens as higher
 * values are made. The game state lives in PlayerPrefs: OnApplicationPause writes the piles and
 * counters, and PlayGame reads them back while the "GameGoing" flag is 1. Discards, the banner,
 * interstitial ads and rewarded ads (AdMob first, Unity Ads as the fallback) are all driven from
 * the same singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GameAnalyticsSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Indexed by maxPower - 1; each entry lists the rows of valueRows a new card may be drawn
    /// from. Row 0 is used only at maxPower 1, so a fresh game deals only from valueRows[0].
    /// </summary>
    private List<int[]> rowsByPower = new List<int[]>()
    {
        new[] {0},
        new[] {1},
        new[] {1, 2},
        new[] {1, 2, 3},
        new[] {1, 2, 3, 4},
        new[] {1, 2, 3, 4, 5},
        new[] {1, 2, 3, 4, 5, 6},
        new[] {1, 2, 3, 4, 5, 6, 7},
        new[] {1, 2, 3, 4, 5, 6, 7, 8},
        new[] {1, 2, 3, 4, 5, 6, 7, 8, 9},
        new[] {1, 2, 3, 4, 5, 6, 7, 8, 9, 10}
    };


    /// <summary>
    /// Card values as pool names, one row per difficulty step; a row is picked through
    /// rowsByPower, then a value is picked uniformly from that row.
    /// </summary>
    private List<string[]> valueRows = new List<string[]>()
    {
        new[] {"2"},
        new[] {"2", "4"},
        new[] {"2", "4", "8"},
        new[] {"4", "8", "16"},
        new[] {"4", "8", "16", "32"},
        new[] {"4", "8", "16", "32", "64"},
        new[] {"8", "16", "32", "64", "128"},
        new[] {"16", "32", "64", "128", "256"},
        new[] {"32", "64", "128", "256", "512"},
        new[] {"64", "128", "256", "512", "1024"},
        new[] {"64", "128", "256", "512", "1024"},
    };

    /// <summary>
    /// Maximum number of cards in one pile. A normal card that does not match the top of a full
    /// pile is sent back, and the game ends once every pile holds this many cards.
    /// </summary>
    public int pileSize = 8;

    public GameObject discardObject;
    public SpriteRenderer discardRenderer;
    public Sprite[] discardSprites;
    /// <summary>
    /// Number of discards used so far, from 0 to 2. It indexes discardSprites, so that array needs
    /// at least three sprites.
    /// </summary>
    private int discardCounter = 0;

    public Transform firstStartPlace;
    public Transform secondStartPlace;

    /// <summary>
    /// firstStartPlaceCard is the card the player can drag now, and secondStartPlaceCard is the
    /// disabled preview of the card that comes next.
    /// </summary>
    private Card firstStartPlaceCard;
    private Card secondStartPlaceCard;

    public Transform[] pileTransforms;
    /// <summary>
    /// Four piles, built in Awake. Each list runs from the bottom card at index 0 to the top card
    /// at its end, and pileTransforms must hold a matching transform for each pile.
    /// </summary>
    private List<List<Card>> cardPiles;

    /// <summary>
    /// maxValue is the highest value made so far. Each time it rises, maxPower goes up by one and
    /// selects a wider entry of rowsByPower.
    /// </summary>
    private int maxValue = 2;
    private int maxPower = 1;
    public bool IsGameGoing;

    public bool AllowInput;
    public int Score = 0;
    public int BestScore = 0;
    public int Stars = 0;

    /// <summary>
    /// Decides what a finished rewarded ad grants: two stars when true, one discard back when
    /// false. ShowRewarded does not set it, so its caller must set it first.
    /// </summary>
    public bool starReward = false;

    public int Experience = 0;
    public int Level = 1;

    /// <summary>
    /// Cumulative experience thresholds: Level n ends at xpNeeds[n - 1]. Level stops at the array
    /// length.
    /// </summary>
    private int[] xpNeeds = {250, 5000, 30000, 100000, 10000000};

    /// <summary>
    /// Set by the first instance to wake; any later GameManager destroys its own GameObject.
    /// </summary>
    public static GameManager Instance;

    private BannerView banner;
    private RewardBasedVideoAd rewardedAd;
    private InterstitialAd interstitialAd;
    private ShowOptions unityRewardedOptions;

    /// <summary>
    /// currentAddLevel is the number of the next intermediate milestone inside the current level;
    /// it is reset to 1 on each level-up.
    /// </summary>
    private int currentAddLevel = 1, totalAddLevel = 1;
    

    private void Awake()
    {
        if (Instance)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }

        cardPiles = new List<List<Card>>();
        for (int i = 0; i < 4; i++)
        {
            List<Card> pile = new List<Card>();
            cardPiles.Add(pile);
        }
        
        GameAnalytics.Initialize();
        string appId = "YOUR_ADMOB_APP_ID";
        string bannerId = "YOUR_BANNER_AD_UNIT_ID";
        string interstitialId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        
        MobileAds.Initialize(appId);
        banner = new BannerView(bannerId, AdSize.Banner, AdPosition.Bottom);
        interstitialAd = new InterstitialAd(interstitialId);
        rewardedAd = RewardBasedVideoAd.Instance;
        // The AdMob reward and the Unity Ads result callback below apply the same reward. A
        // discard refund lowers discardCounter and brings back the matching sprite.
        rewardedAd.OnAdRewarded += (sender, args) =>
        {
            if (starReward)
            {
                Stars += 2;
                PlayerPrefs.SetInt("Stars", Stars);
                ScreensManager.Instance.UpdateStars();
            }
            else
            {
                discardCounter--;
                discardRenderer.sprite = discardSprites[discardCounter];
            }
        };
        // Each ad loads its next copy as soon as the current one closes, so it is ready the next
        // time it is shown.
        rewardedAd.OnAdClosed += (sender, args) => { RequestRewardedAd(); };
        interstitialAd.OnAdClosed += (sender, args) => { RequestInterstitialAd(); };
        unityRewardedOptions = new ShowOptions
        {
            resultCallback = result =>
            {
                // Unity Ads grants the reward only for a fully watched video; skipped or failed
                // results give nothing.
                if (result == ShowResult.Finished)
                {
                    if (starReward)
                    {
                        Stars += 2;
                        PlayerPrefs.SetInt("Stars", Stars);
                        ScreensManager.Instance.UpdateStars();
                    }
                    else
                    {
                        discardCounter--;
                        discardRenderer.sprite = discardSprites[discardCounter];
                    }
                }
            }
        };

        AdRequest request = new AdRequest.Builder().Build();
        banner.LoadAd(request);
        
        BestScore = PlayerPrefs.GetInt("BestScore", 0);
        Experience = PlayerPrefs.GetInt("Experience", 0);
        Level = PlayerPrefs.GetInt("Level", 1);
        // With no saved value, the star count starts at ten per level past the first, so a Level 3
        // player starts with 20 stars.
        Stars = PlayerPrefs.GetInt("Stars", (Level - 1) * 10);

        // Discarding unlocks at Level 2; DropToPile also turns the discard object on when that
        // level is reached.
        if (Level > 1)
        {
            discardObject.SetActive(true);
        }
    }

    private void Start()
    {
        if (Level > 1)
        {
            // Progress within the level is measured from the previous threshold. At Level 2 with
            // 17500 experience, that is (17500 - 250) / (5000 - 250), about 0.36.
            int prevXP = Level == 1 ? 0 : xpNeeds[Level - 2];
            float xpInThisLevel = Experience - prevXP;
            float ratio = xpInThisLevel / (xpNeeds[Level - 1] - prevXP);
            // With no saved value, the milestone count is taken from the ratio in steps of 1 /
            // 2^(Level-1), plus one for the next milestone. At Level 2 and ratio 0.5, that step is
            // 0.5, so the count is 2.
            currentAddLevel = PlayerPrefs.GetInt("CurrentAddLevel", (int) (ratio / (1 / (Mathf.Pow(2, Level - 1)))) + 1);
            print(currentAddLevel);
            ScreensManager.Instance.UpdateLevelUp(Level - 1, ratio);
        }
        else
        {
            // Level 1 has no intermediate milestones, so only the progress bar ratio is sent.
            int prevXP = 0;
            float xpInThisLevel = Experience - prevXP;
            float ratio = xpInThisLevel / (xpNeeds[Level - 1] - prevXP);
            ScreensManager.Instance.UpdateLevelUpRatio(ratio);
        }

        ScreensManager.Instance.UpdateStars();
    }

    private void RequestRewardedAd()
    {
        string adUnitId = "YOUR_REWARDED_AD_UNIT_ID";
        AdRequest request = new AdRequest.Builder().Build();
        rewardedAd.LoadAd(request, adUnitId);
    }

    private void RequestInterstitialAd()
    {
        AdRequest request = new AdRequest.Builder().Build();

        interstitialAd.LoadAd(request);
    }

    /// <summary>
    /// Starts a game, resuming the saved one when "GameGoing" is 1. Counters are reset first, so a
    /// fresh game starts at value 2, no score and no discards used.
    /// </summary>
    public void PlayGame()
    {
        AllowInput = true;
        IsGameGoing = true;

        maxValue = 2;
        maxPower = 1;
        Score = 0;
        discardCounter = 0;

        string firstCard = "2", secondCard = "2";

        if (PlayerPrefs.GetInt("GameGoing") == 1)
        {
            for (int i = 0; i < cardPiles.Count; i++)
            {
                string savedPile = PlayerPrefs.GetString("Pile" + i);
                // A pile saved with no cards is an empty string and stays empty, so its collider
                // remains enabled and it can accept a first card.
                if (savedPile == string.Empty)
                {
                    continue;
                }

                string[] pileCards = savedPile.Split(' ');
                for (int j = 0; j < pileCards.Length; j++)
                {
                    // A pile's collider is enabled only while the pile is empty, matching
                    // DropToPile, which turns it off on the first card and back on when a pile is
                    // cleared.
                    pileTransforms[i].GetComponent<Collider2D>().enabled = false;
                    Card card = ObjectPool.Instance.Instantiate(pileCards[j]).GetComponent<Card>();
                    // The sorting order is 2 for the bottom card and rises by 2 per card, the same
                    // order that DropToPile gives a card it adds as count * 2.
                    card.ChangeOrder(j * 2 + 2);
                    card.CanCarry = false;
                    if (j == 0)
                    {
                        card.transform.position = pileTransforms[i].position;
                    }
                    else
                    {
                        // Each card sits 0.5 units below the card under it in the pile.
                        card.transform.position = cardPiles[i][j - 1].transform.position + Vector3.down * 0.5f;
                    }

                    // Only the top card of a restored pile stays enabled.
                    if (j != pileCards.Length - 1)
                    {
                        card.DisableCard();
                    }

                    cardPiles[i].Add(card);
                }
            }

            // These keys are written only by OnApplicationPause, so a resumed game expects that
            // save to have happened.
            maxValue = PlayerPrefs.GetInt("MaxValue");
            maxPower = PlayerPrefs.GetInt("MaxPower");
            Score = PlayerPrefs.GetInt("Score");
            discardCounter = PlayerPrefs.GetInt("DiscardCounter");

            string[] nextCards = PlayerPrefs.GetString("NextCards").Split(' ');
            firstCard = nextCards[0];
            secondCard = nextCards[1];
        }
        discardRenderer.sprite = discardSprites[discardCounter];
        
        PlayerPrefs.SetInt("GameGoing", 1);

        ScreensManager.Instance.UpdateTexts();
        ScreensManager.Instance.ChangeScreen(Screens.GAME);

        // The first card is spawned at the preview place and slides to the play place, becoming
        // the draggable card. The second card then fills the preview place, disabled.
        GameObject ins = ObjectPool.Instance.Instantiate(
            firstCard,
            secondStartPlace.position, true);
        secondStartPlaceCard = ins.GetComponent<Card>();
        secondStartPlaceCard.ChangeOrder(40);
        secondStartPlaceCard.ChangeOrder(42);

        secondStartPlaceCard.transform.DOMove(firstStartPlace.position, 0.5f);

        firstStartPlaceCard = secondStartPlaceCard;
        firstStartPlaceCard.OnEnable();

        ins = ObjectPool.Instance.Instantiate(
            secondCard,
            secondStartPlace.position, true);
        secondStartPlaceCard = ins.GetComponent<Card>();
        secondStartPlaceCard.ChangeOrder(40);
        secondStartPlaceCard.DisableCard();
    }

    /// <summary>
    /// When the AdMob interstitial is not loaded yet, a new one is requested and the Unity Ads
    /// "video" placement is shown instead if it is ready.
    /// </summary>
    public void ShowInterstitialAd()
    {
        if (interstitialAd.IsLoaded())
        {
            interstitialAd.Show();
        }
        else
        {
            RequestInterstitialAd();
            if (Advertisement.IsReady("video"))
            {
                Advertisement.Show("video");
            }
        }
    }

    /// <summary>
    /// Pile cards are only deactivated, which makes them free for reuse in ObjectPool.
    /// </summary>
    public void RestartGame()
    {
        for (int i = 0; i < cardPiles.Count; i++)
        {
            for (int j = 0; j < cardPiles[i].Count; j++)
            {
                cardPiles[i][j].gameObject.SetActive(false);
            }
            
            cardPiles[i].Clear();  
        }
        
        IsGameGoing = false;
        // The flag must be cleared before PlayGame runs; otherwise PlayGame would reload the saved
        // piles instead of dealing a fresh game.
        PlayerPrefs.SetInt("GameGoing", 0);
        firstStartPlaceCard.gameObject.SetActive(false);
        secondStartPlaceCard.gameObject.SetActive(false);
        PlayGame();
        
        // PlayGame does not touch colliders on a fresh start, so the now-empty piles are
        // re-enabled here, after it.
        for (int i = 0; i < pileTransforms.Length; i++)
        {
            pileTransforms[i].GetComponent<Collider2D>().enabled = true;
        }
    }


    private void OnApplicationQuit()
    {
        OnApplicationPause(true);
    }

    /// <summary>
    /// Saves only while a game is in progress. Quitting also passes through here with paused set to
    /// true.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused && IsGameGoing)
        {
            print("heleloy");

            // Each pile is saved as its values joined by single spaces, which is the format
            // PlayGame splits on.
            string pileCards = string.Empty;

            for (int i = 0; i < cardPiles.Count; i++)
            {
                pileCards = string.Empty;
                for (int j = 0; j < cardPiles[i].Count; j++)
                {
                    if (j != cardPiles[i].Count - 1)
                    {
                        pileCards += cardPiles[i][j].cardValue + " ";
                    }
                    else
                    {
                        pileCards += cardPiles[i][j].cardValue;
                    }
                }

                PlayerPrefs.SetString("Pile" + i, pileCards);
            }

            // The play card comes first and the preview second, matching how PlayGame reads
            // nextCards[0] and nextCards[1].
            PlayerPrefs.SetString("NextCards",
                firstStartPlaceCard.cardValue + " " + secondStartPlaceCard.cardValue);
            PlayerPrefs.SetInt("MaxValue", maxValue);
            PlayerPrefs.SetInt("MaxPower", maxPower);
            PlayerPrefs.SetInt("Score", Score);
            PlayerPrefs.SetInt("DiscardCounter", discardCounter);
            PlayerPrefs.SetInt("Experience", Experience);
            PlayerPrefs.SetInt("CurrentAddLevel", currentAddLevel);
        }
    }

    /// <summary>
    /// Clearing "GameGoing" stops the next PlayGame from resuming this finished board.
    /// </summary>
    public void GameOver()
    {
        ShowInterstitialAd();
        
        AllowInput = false;
        IsGameGoing = false;

        PlayerPrefs.SetInt("GameGoing", 0);

        ScreensManager.Instance.ChangeScreen(Screens.END);
    }

    /// <summary>
    /// Places a dropped card on pile pileNo, resolves merges, and then adds score and experience
    /// equal to multiplier * totalScore. pileStart marks a drop onto an empty pile; otherwise the
    /// pile must hold at least one card.
    /// </summary>
    public IEnumerator DropToPile(Card card, int pileNo, bool pileStart = false)
    {
        List<Card> cardPile = cardPiles[pileNo];

        int multiplier = 0;
        int totalScore = 0;

        SoundManager.Instance.PlaySound(3);

        if (pileStart)
        {
            // A value of -1 or -2 dropped on an empty pile has nothing to act on, so the card is
            // removed and a new card is still dealt.
            if (card.cardValue == -1 || card.cardValue == -2)
            {
                card.gameObject.SetActive(false);
                if (card.cardValue == -2)
                {
                    SoundManager.Instance.PlaySound(4);
                }
            }
            else
            {
                var pileTransform = pileTransforms[pileNo];
                pileTransform.GetComponent<Collider2D>().enabled = false;
                card.transform.position = pileTransform.position;
                cardPile.Add(card);
            }
        }
        else
        {
            var lastCard = cardPile[cardPile.Count - 1];
            // Only a normal card is refused by a full pile, and only when it differs from the top
            // card; -1, -2 and a matching card are always accepted.
            if (card.cardValue > -1 && card.cardValue != lastCard.cardValue && cardPile.Count == pileSize)
            {
                DropToStart(card.transform);
                yield break;
            }
            else
            {
                bool isWild = false;
                // A -1 card takes the top card's value, so it always merges at least once.
                if (card.cardValue == -1)
                {
                    card.cardValue = lastCard.cardValue;
                    isWild = true;
                }
                else if (card.cardValue == -2)
                {
                    // A -2 card clears the whole pile. The multiplier is 1 plus the pile size and
                    // totalScore is the sum of the values, so clearing [8, 4, 2] scores 4 * 14 =
                    // 56.
                    multiplier++;
                    multiplier += cardPile.Count;
                    for (int i = 0; i < cardPile.Count; i++)
                    {
                        cardPile[i].gameObject.SetActive(false);
                        totalScore += cardPile[i].cardValue;
                    }

                    cardPile.Clear();

                    var pileTransform = pileTransforms[pileNo];
                    pileTransform.GetComponent<Collider2D>().enabled = true;
                    card.gameObject.SetActive(false);
                    lastCard.gameObject.SetActive(false);
                    SoundManager.Instance.PlaySound(4);

                    goto End;
                }

                // Each pass removes the top card and merges into the next one down. Dropping 4 on
                // [8, 4] first makes 8 (multiplier 1, total 8), then 8 meets 8 and makes 16
                // (multiplier 2, total 24); the pile is then empty, so 16 becomes its only card
                // and the score gains 48.
                while (card.cardValue == lastCard.cardValue)
                {
                    cardPile.RemoveAt(cardPile.Count - 1);

                    int newValue = card.cardValue * 2;

                    // Before the wild card is deactivated, its own value is restored, so when the
                    // pool reuses that object it is a wild card again.
                    if (isWild)
                    {
                        card.cardValue = -1;
                        isWild = false;
                    }

                    multiplier++;

                    if (multiplier > 1)
                    {
                        SoundManager.Instance.PlaySound(0);
                    }

                    // Reaching 4096 clears the rest of the pile. That 4096 adds nothing to
                    // totalScore; the score comes from the remaining values times the multiplier.
                    if (newValue == 4096)
                    {
                        multiplier += cardPile.Count;
                        for (int i = 0; i < cardPile.Count; i++)
                        {
                            cardPile[i].gameObject.SetActive(false);
                            totalScore += cardPile[i].cardValue;
                        }

                        cardPile.Clear();

                        var pileTransform = pileTransforms[pileNo];
                        pileTransform.GetComponent<Collider2D>().enabled = true;
                        card.gameObject.SetActive(false);
                        lastCard.gameObject.SetActive(false);

                        goto End;
                    }

                    // A new highest value widens the draw range. Making 4 raises maxPower to 2,
                    // which deals from {2, 4}, and making 8 raises it to 3, which also allows row
                    // 2.
                    if (newValue > maxValue)
                    {
                        maxValue = newValue;
                        maxPower++;
                    }

                    var combineAnimation = false;


                    card.transform.position = lastCard.transform.position + Vector3.down * 0.5f;
                    Tweener tweener = null;
                    // Waits frame by frame until the tween of the card onto lastCard completes, so
                    // the merged card appears only after the movement finishes.
                    while (!combineAnimation)
                    {
                        if (tweener != null && tweener.IsPlaying())
                        {
                            yield return null;
                        }
                        else
                        {
                            tweener = card.transform.DOMove(lastCard.transform.position, 0.3f)
                                .OnComplete(() => { combineAnimation = true; });
                            yield return null;
                        }
                    }

                    card.gameObject.SetActive(false);

                    totalScore += newValue;

                    // The merged card comes from the pool named after the doubled value and takes
                    // lastCard's sorting order.
                    var combined = ObjectPool.Instance.Instantiate(string.Empty + newValue,
                        lastCard.transform.position, true);
                    card = combined.GetComponent<Card>();
                    card.ChangeOrder(lastCard.GetOrder());

                    lastCard.gameObject.SetActive(false);
                    if (cardPile.Count != 0)
                    {
                        lastCard = cardPile[cardPile.Count - 1];
                    }
                    else
                    {
                        lastCard = null;
                        break;
                    }
                }

                // The new top card is placed 0.5 units below the card it now rests on, and that
                // lower card is disabled so only the top card stays active.
                if (lastCard != null)
                {
                    card.transform.position = lastCard.transform.position + Vector3.down * 0.5f;
                    lastCard.Glow.SetActive(false);
                    lastCard.DisableCard();
                }

                // The floating "x" label appears only for a chain of two or more merges. The
                // label's alpha is set back to 1 before the label returns to the pool, so it is
                // visible the next time it is used.
                if (multiplier > 1)
                {
                    var multText = ObjectPool.Instance.Instantiate("Mult", card.transform.position, true);
                    var multTextComp = multText.GetComponentInChildren<Text>();
                    multTextComp.text = "x" + multiplier;
                    multText.transform.DOMove(multText.transform.position + Vector3.up * 0.5f, 1);
                    multTextComp.DOFade(0, 1)
                        .OnComplete(() =>
                        {
                            multTextComp.DOFade(1, 0);
                            multText.SetActive(false);
                        });
                }

                cardPile.Add(card);
            }
        }

        // Skipped through End when the card was deactivated by a clear or by reaching 4096.
        card.ChangeOrder(cardPile.Count * 2);
        card.CanCarry = false;

        End:
        CreateNewCard();

        // newScore is used for the best score and as the target of the score animation.
        var newScore = Score + multiplier * totalScore;
        if (newScore > BestScore)
        {
            BestScore = newScore;
            PlayerPrefs.SetInt("BestScore", BestScore);
        }

        Experience += multiplier * totalScore;
        PlayerPrefs.SetInt("Experience", Experience);

        //ExperincePanel 
        int prevXP = Level == 1 ? 0 : xpNeeds[Level - 2];
        float xpInThisLevel = Experience - prevXP;
        var thisLevelMaxXP = xpNeeds[Level - 1];
        float ratio = xpInThisLevel / (thisLevelMaxXP - prevXP);
        ScreensManager.Instance.GainXP(ratio);

        // Level stops at xpNeeds.Length, so Level 5 is the last level and xpNeeds[Level - 1] stays
        // in range. A level-up resets the milestone count in place of checking for a milestone.
        if (Experience >= thisLevelMaxXP && Level < xpNeeds.Length)
        {
            StartCoroutine(ScreensManager.Instance.LevelUp(Level));
            SoundManager.Instance.PlaySound(5);
            Level++;
            currentAddLevel = 1;
            PlayerPrefs.SetInt("Level", Level);
            PlayerPrefs.SetInt("CurrentAddLevel", currentAddLevel);
        }
        else
        {
            CalculateIsAddLevelUp(ratio);
        }

        if (Level == 2)
        {
            discardObject.SetActive(true);
        }

        StartCoroutine(ScoreAnimation(.3f, newScore));

        // The game ends only when every pile is at pileSize after this drop.
        int fullPiles = 0;
        for (int i = 0; i < cardPiles.Count; i++)
        {
            if (cardPiles[i].Count == pileSize)
            {
                fullPiles++;
            }
        }

        if (fullPiles == cardPiles.Count)
        {
            GameOver();
        }
    }

    /// <summary>
    /// Reports at most one intermediate milestone per call, even if the ratio has passed several.
    /// </summary>
    private void CalculateIsAddLevelUp(float ratio)
    {
        if (Level == 1)
        {
            return;
        }

        // The milestone step halves with each level: 0.5 at Level 2 and 0.25 at Level 3, where
        // milestones fall at ratios of 0.25, 0.5 and 0.75.
        var thisLevelWeight = 1 / (Mathf.Pow(2, Level - 1));

        if (ratio >= thisLevelWeight * currentAddLevel)
        {
            ScreensManager.Instance.AdditionalLevelUp();
            SoundManager.Instance.PlaySound(5);
            currentAddLevel++;
        }
    }

    /// <summary>
    /// Moves Score frame by frame from its current value to newScore over the given time.
    /// Mathf.Lerp clamps t, so the last frame lands exactly on newScore even when the timer
    /// overshoots.
    /// </summary>
    private IEnumerator ScoreAnimation(float time, int newScore)
    {
        float timer = 0;
        int currentScore = Score;
        while (timer < time)
        {
            timer += Time.deltaTime;
            Score = (int) Mathf.Lerp(currentScore, newScore, timer / time);
            ScreensManager.Instance.UpdateTexts();
            yield return null;
        }
    }

    /// <summary>
    /// Returns a refused card to the play place without dealing a new one.
    /// </summary>
    public void DropToStart(Transform carriable)
    {
        carriable.transform.position = firstStartPlace.position;
        SoundManager.Instance.PlaySound(1);
    }

    /// <summary>
    /// Two free discards per game. Each one removes the carried card and deals the next one, and it
    /// returns false once both are used.
    /// </summary>
    public bool Discard(GameObject carriable)
    {
        if (discardCounter < 2)
        {
            carriable.SetActive(false);
            CreateNewCard();
            discardCounter++;
            discardRenderer.sprite = discardSprites[discardCounter];
            SoundManager.Instance.PlaySound(7);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Offered only when both free discards are used. A finished ad lowers discardCounter, which
    /// gives one more discard.
    /// </summary>
    public void DiscardRewarded()
    {
        if (discardCounter == 2)
        {
            starReward = false;
            if (rewardedAd.IsLoaded())
            {
                rewardedAd.Show();
            }
            else
            {
                RequestRewardedAd();
                if (Advertisement.IsReady("rewardedVideo"))
                {
                    Advertisement.Show("rewardedVideo", unityRewardedOptions);
                }
            }
        }
    }

    public void ShowRewarded()
    {
        if (rewardedAd.IsLoaded())
        {
            rewardedAd.Show();
        }
        else
        {
            RequestRewardedAd();
            if (Advertisement.IsReady("rewardedVideo"))
            {
                Advertisement.Show("rewardedVideo", unityRewardedOptions);
            }
        }
    }

    /// <summary>
    /// Promotes the preview card to the draggable card, then rolls a new preview. First a row is
    /// picked from rowsByPower[maxPower - 1], then a value is picked from that row.
    /// </summary>
    private void CreateNewCard()
    {
        secondStartPlaceCard.ChangeOrder(42);
        secondStartPlaceCard.transform.DOMove(firstStartPlace.position, 0.5f);
        firstStartPlaceCard = secondStartPlaceCard;
        firstStartPlaceCard.OnEnable();
        firstStartPlaceCard.Glow.SetActive(false);

        // maxPower starts at 1, so powerDiff starts at 0; maxPower above 11 would index past the
        // end of rowsByPower.
        var powerDiff = maxPower - 1;
        int roll = rowsByPower[powerDiff][UnityEngine.Random.Range(0, rowsByPower[powerDiff].Length)];

        string nextValue = valueRows[roll][UnityEngine.Random.Range(0, valueRows[roll].Length)];

        // From Level 4, a second, independent roll below 0.06 gives a -2 whenever the first roll
        // did not give a -1, so -2 comes up about 0.97 * 0.06, roughly 5.8% of the time. Level 3
        // offers only -1, at 3%.
        if (Level >= 4)
        {
            if (UnityEngine.Random.value < 0.03f)
            {
                nextValue = "-1";
            }
            else if (UnityEngine.Random.value < 0.06f)
            {
                nextValue = "-2";
            }
        }
        else if (Level >= 3)
        {
            if (UnityEngine.Random.value < 0.03f)
            {
                nextValue = "-1";
            }
        }

        GameObject ins = ObjectPool.Instance.Instantiate(
            nextValue,
            secondStartPlace.position, true);
        secondStartPlaceCard = ins.GetComponent<Card>();
        secondStartPlaceCard.ChangeOrder(40);
        secondStartPlaceCard.DisableCard();
        secondStartPlaceCard.Glow.SetActive(false);
    }
}
