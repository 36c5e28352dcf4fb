/*
 * Checks single rules through short scenes built from saved games and prefs: chained merges and
 * their score, clearing at 4096, refusal by a full pile, shortened score texts, the get-stars path
 * and how the rate prompt repeats.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules and branches that the jobs rest on.</summary>
public class RuleTests : SceneTest
{
    [Fact]
    public void PilesChainMergesClearAt4096AndRefuseANonMatchingCardWhenFull()
    {
        // The next cards are 4 then 2048, pile 0 is 16 8 4 with 4 on top, pile 1 ends in 2048, and
        // pile 2 is full with eight 64s.
        Saved("4 2048", "16 8 4", "4 2048", string.Join(" ", Enumerable.Repeat("64", 8)));
        Start();
        Play("tap PlayGame");

        // 4 makes 8, then 16, then 32: three merges, so 3 x (8 + 16 + 32).
        string screen = Play("drag pile 0");
        Assert.Contains("pile 0: 32\n", screen);
        Assert.Contains("Score: 168", screen);
        // The multiplier label shows the three merges of the chain.
        Assert.Contains(ObjectPool.Instance.poolsByName["Mult"].objects, o => o.GetComponentInChildren<Text>().text == "x3");

        // 4096 clears the pile and scores only the cards below it: (1 merge + 1 card) x 4.
        screen = Play("drag pile 1");
        Assert.Contains("pile 1:\n", screen);
        Assert.Contains("Score: 176", screen);

        // The current and next cards text is kept so the refused drop can be checked to leave it
        // unchanged.
        string cards = screen[screen.IndexOf("current")..];
        screen = Play("drag pile 2");
        Assert.Contains("sound: back", screen);
        Assert.Contains("pile 2: 64 64 64 64 64 64 64 64\n", screen);
        Assert.EndsWith(cards, screen);
    }

    [Fact]
    public void ScoreTextsShortenThousandsAndMillions()
    {
        PlayerPrefs.SetInt("BestScore", 4500);
        Saved("2 2");
        PlayerPrefs.SetInt("Score", 1234567);
        Start();
        // 1234567 is shown with two decimals as 1.23M and 4500 as 4.50K.
        Assert.Contains("Score: 1.23M\nBest: 4.50K", Play("tap PlayGame"));
    }

    [Fact]
    public void TooFewStarsOpenTheGetStarsPanelWhoseAdPaysTwo()
    {
        Start();
        Assert.Contains("panel: Get stars panel", Play("tap OpenStore", "tap ClickCardSet 1", "tap BuySet"));
        // With 0 stars the 10-star set stays unbought.
        Assert.Equal(0, PlayerPrefs.GetInt("Market1"));

        string screen = Play("tap GetStars");
        Assert.Contains("ad: ", screen);
        Assert.Contains("Stars: 2", screen);
    }

    [Fact]
    public void RatePromptReturnsEveryThirdOpenUntilRated()
    {
        PlayerPrefs.SetInt("AppOpenCount", 5);
        Assert.Contains("panel: Rate panel", Start());
        Assert.Contains("open: market://", Play("tap RateAppMain"));
        // Rating from the main-screen button grants no stars, and after it a count of 8 no longer
        // prompts.
        Assert.Equal(0, GameManager.Instance.Stars);

        PlayerPrefs.SetInt("AppOpenCount", 8);
        Assert.DoesNotContain("panel: Rate panel", Start());
    }
}
