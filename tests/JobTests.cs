/*
 * Drives the scene through whole player sessions: each test seeds PlayerPrefs directly or through
 * Saved, launches with Start, then feeds tap, drag, pause and key commands through Play and checks
 * the printed screen text and the prefs left behind. PlayerPrefs are cleared only when a test
 * begins, so later steps inside one test inherit what earlier steps saved, as the level test does
 * across three launches.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of shared/JOBS.md, played as a player does.</summary>
public class JobTests : SceneTest
{
    [Fact]
    public void LaunchReadsTheSaveAndShowsTheMainScreen()
    {
        PlayerPrefs.SetInt("BestScore", 900);
        PlayerPrefs.SetInt("Experience", 125);
        PlayerPrefs.SetInt("Stars", 3);
        PlayerPrefs.SetInt("AppOpenCount", 1);
        PlayerPrefs.SetInt("Market1", 1);
        PlayerPrefs.SetInt("CardSet", 1);

        string screen = Start();

        Assert.Contains("screen: Main screen", screen);
        Assert.Contains("xp: 0.50", screen);
        // With AppOpenCount saved as 1, the launch raises it to 2 and shows no rate prompt.
        Assert.DoesNotContain("panel: Rate panel", screen);
        Assert.Equal(2, PlayerPrefs.GetInt("AppOpenCount"));
        // The saved CardSet 1 must already be on the pooled 2 and 2048 cards right after launch.
        Assert.True(PoolShowsSet("card set 1"));
        Assert.Contains("Best: 900\nStars: 3", Play("tap PlayGame"));
    }

    [Fact]
    public void NewGameDealsTwoCards()
    {
        Start();
        string screen = Play("tap PlayGame");
        Assert.Contains("screen: Game screen\nScore: 0\nBest: 0", screen);
        // With no saved game, both dealt cards are 2.
        Assert.Contains("current: 2, next: 2", screen);
    }

    [Fact]
    public void DraggedCardsStartAPileAndMerge()
    {
        Start();
        // The first drag lays the current 2 on the empty pile 0.
        Assert.Contains("pile 0: 2\n", Play("tap PlayGame", "drag pile 0"));
        // The card that starts a pile can't be picked up again.
        Engine.Press(GameManager.Instance.pileTransforms[0].position);
        Engine.Move(new Vector3(0, -7));
        Engine.Frame();
        Engine.Release();
        // Pile 0 stays a single 2 and the next 2 goes to pile 1, so the following drag can merge
        // on pile 0.
        Assert.Contains("pile 0: 2\n", Play("drag pile 1"));

        string screen = Play("drag pile 0");
        Assert.Contains("pile 0: 4\n", screen);
        Assert.Contains("Score: 4\nBest: 4", screen);
        // Experience started at 0 and gains the same 4 that the score does.
        Assert.Equal(4, PlayerPrefs.GetInt("Experience"));

        // Releasing away from every pile plays the back sound and changes no pile.
        screen = Play("drag away");
        Assert.Contains("sound: back", screen);
        Assert.Contains("pile 0: 4\npile 1: 2\npile 2:\n", screen);
    }

    [Fact]
    public void WildCardMergesAndFlameCardClears()
    {
        // The next cards are -1 then -2, pile 0 is 8 with 4 on top, and pile 1 is 2, 4, 8.
        Saved("-1 -2", "8 4", "2 4 8");
        Start();
        Play("tap PlayGame");

        string screen = Play("drag pile 0");
        Assert.Contains("pile 0: 16\n", screen);
        // The wild card turns 8, 4 into a single 16, and 48 matches two merges scored as 2 x (8 +
        // 16).
        Assert.Contains("Score: 48", screen);

        screen = Play("drag pile 1");
        Assert.Contains("sound: flame", screen);
        Assert.Contains("pile 1:\n", screen);
        // Clearing the 2, 4, 8 pile adds 56, taking the score from 48 to 104.
        Assert.Contains("Score: 104", screen);
    }

    [Fact]
    public void DiscardThrowsTwoCardsAwayThenAnAdGivesOneBack()
    {
        PlayerPrefs.SetInt("Level", 2);
        Start();
        Assert.Contains("discard: discards used 0", Play("tap PlayGame"));

        // Two discards use up both.
        Assert.Contains("discard: discards used 2", Play("drag discard", "drag discard"));

        // A third discard with none left plays a rewarded video instead, which drops the used
        // count back to 1 and leaves the current 2 in hand.
        string screen = Play("drag discard");
        Assert.Contains("ad: rewardedVideo", screen);
        Assert.Contains("discard: discards used 1", screen);
        Assert.Contains("current: 2", screen);
        Assert.Contains("discard: discards used 2", Play("drag discard"));
    }

    [Fact]
    public void CrossingAThresholdLevelsUpAndAMilestoneGivesAStar()
    {
        // 245 experience plus the 8 from merging 4 onto 4 gives 253, past the 250 threshold into
        // level 2.
        PlayerPrefs.SetInt("Experience", 245);
        Saved("4 4", "4");
        Start();
        Play("tap PlayGame");

        string screen = Play("drag pile 0");
        Assert.Contains("panel: Level panel", screen);
        Assert.Contains("Stars: 2\nLevel text: You reached level 2!", screen);
        Assert.Contains("ad: video", screen);
        Assert.Equal(2, PlayerPrefs.GetInt("Level"));

        // Level 2 runs from 250 to 5000 experience in two milestones; the first is passed at 2625.
        PlayerPrefs.SetInt("Experience", 2610);
        // The first merge gives 2610 + 8 = 2618, still under 2625, and the second reaches 2626 and
        // pays a star, moving Stars from 2 to 3 without changing the level.
        PlayerPrefs.SetInt("CurrentAddLevel", 1);
        Saved("4 4", "4", "4");
        Start();
        Assert.DoesNotContain("panel: Level panel", Play("tap PlayGame", "drag pile 0"));
        screen = Play("drag pile 1");
        Assert.Contains("Stars: 3\nLevel text: You've passed a level and got 1 Star!", screen);
        Assert.Equal(2, PlayerPrefs.GetInt("Level"));

        // Level 5 is the last: passing its threshold keeps it, and the next start still plays.
        PlayerPrefs.SetInt("Level", 5);
        // Adding 8 to 9999995 crosses the threshold while already at level 5.
        PlayerPrefs.SetInt("Experience", 9999995);
        Saved("4 4", "4");
        Start();
        Play("tap PlayGame", "drag pile 0");
        Assert.Equal(5, PlayerPrefs.GetInt("Level"));
        Assert.Contains("screen: Main screen", Start());
    }

    [Fact]
    public void FillingTheLastPileEndsTheGame()
    {
        string full = string.Join(" ", Enumerable.Repeat("2", 8));
        // Piles 0 to 2 hold eight cards and pile 3 holds seven, so the current 4, which can't
        // merge with pile 3's top 2, becomes its eighth card and leaves no pile with room.
        Saved("4 2", full, full, full, "2 2 2 2 2 2 2");
        Start();

        string screen = Play("tap PlayGame", "drag pile 3");
        Assert.Contains("screen: End screen", screen);
        Assert.Contains("ad: video", screen);
        Assert.Contains("pile 3: 2 2 2 2 2 2 2 4", screen);

        // A finished game is not restored.
        Start();
        Assert.Contains("pile 3:\n", Play("tap PlayGame"));
    }

    [Fact]
    public void RestartClearsThePiles()
    {
        Saved("2 2", "8 4", "16");
        Start();
        // The saved piles and the next cards 2 2 are replaced by empty piles and a fresh deal.
        string screen = Play("tap PlayGame", "tap RestartGame");
        Assert.Contains("pile 0:\npile 1:\n", screen);
        Assert.Contains("current: 2, next: 2", screen);
        Assert.Contains("pile 0: 2\n", Play("drag pile 0"));
    }

    [Fact]
    public void PauseSavesTheGameAndTheNextStartResumesIt()
    {
        Start();
        // Before the pause, pile 0 is 4, pile 1 is 2 and the score is 4.
        Play("tap PlayGame", "drag pile 0", "drag pile 0", "drag pile 1");
        string before = Play("pause");

        Start();
        string after = Play("tap PlayGame");
        // Everything printed from pile 0 onward, piles and dealt cards, must match between the
        // paused game and the resumed one.
        Assert.Equal(before[before.IndexOf("pile 0")..], after[after.IndexOf("pile 0")..]);
        Assert.Contains("Score: 4", after);
    }

    [Fact]
    public void StoreSellsASetForTenStarsAndKeepsTheChoice()
    {
        PlayerPrefs.SetInt("Stars", 12);
        Start();
        // The second child of the set panel is the preview image whose sprite and spin the store
        // steps check.
        Image preview = StoreContent.Instance.setPanel.transform.GetChild(1).GetComponent<Image>();

        Assert.Contains("panel: Buy panel", Play("tap OpenStore", "tap ClickCardSet 2"));
        Assert.Equal("set 2", preview.sprite.name);
        // The preview is still turning until StopTweener settles it at 0.
        Assert.NotEqual(0, preview.transform.rotation.eulerAngles.y);
        Play("tap StopTweener");
        Assert.Equal(0, preview.transform.rotation.eulerAngles.y);

        string screen = Play("tap BuySet");
        Assert.DoesNotContain("panel: Buy panel", screen);
        // 12 stars minus the price of 10 leaves 2.
        Assert.Contains("Stars: 2", screen);
        Assert.True(PoolShowsSet("card set 2"));
        Assert.Contains("screen: Main screen", Play("tap CloseStore"));

        // A new launch keeps the bought set, and picking set 0 swaps the pooled cards straight
        // away.
        Start();
        Assert.True(PoolShowsSet("card set 2"));
        Play("tap ClickCardSet 0");
        Assert.True(PoolShowsSet("card set 0"));
    }

    [Fact]
    public void RatingOpensTheStorePageAndStopsThePrompt()
    {
        PlayerPrefs.SetInt("AppOpenCount", 2);
        // An open count of 2 brings up the prompt on this launch.
        Assert.Contains("panel: Rate panel", Start());

        string screen = Play("tap RateApp");
        Assert.Contains("open: market://details?id=com.solitaire.twenty48", screen);
        Assert.DoesNotContain("panel: Rate panel", screen);
        // Rating from this panel grants 5 stars to a player who had none.
        Assert.Equal(5, GameManager.Instance.Stars);

        PlayerPrefs.SetInt("AppOpenCount", 5);
        // Once rated, a later count of 5 no longer prompts.
        Assert.DoesNotContain("panel: Rate panel", Start());
    }

    [Fact]
    public void BackButtonQuitsAndSavesTheGame()
    {
        Start();
        Play("tap PlayGame", "drag pile 2", "key escape");
        Assert.True(Engine.HasQuit);
        // Escape saves the running game before quitting: pile 2 holds the placed 2 and the next
        // cards are 2 2.
        Assert.Equal("2", PlayerPrefs.GetString("Pile2"));
        Assert.Equal("2 2", PlayerPrefs.GetString("NextCards"));
    }
}
