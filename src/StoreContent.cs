/*
 * Store for card sets. Each child of this transform is a set button, and the PlayerPrefs key
 * "Market" plus an index marks a set as owned. Clicking an owned set highlights it, applies its
 * sprite to every pooled card from value 2 to 2048, and saves it as "CardSet". Clicking an unowned
 * set opens a spinning preview panel instead. BuySet spends 10 stars on the last previewed set and
 * then selects it through the owned branch.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StoreContent : MonoBehaviour
{
    public GameObject setPanel;
    public GameObject getStarsPanel;
    float screenLeft;

    /// <summary>
    /// currentSet is the applied set; selectedSet is the last unowned set previewed, which BuySet
    /// buys.
    /// </summary>
    int currentSet, selectedSet;
    public Sprite [] setSprites;

    public static StoreContent Instance;

    private Tweener tweener;
    /// <summary>
    /// Highlight tint for the selected set's button, written as 0–255 channel values divided by
    /// 255.
    /// </summary>
    private Color selectedColor = new Color(168.0f/255, 255.0f/255, 0, 1);

    void Awake()
    {
        if (Instance)
            Destroy(gameObject);
        else
            Instance = this;
    }

    public void Start()
    {
        screenLeft = Camera.main.ScreenToWorldPoint(Vector3.zero).x;
        // Set 0 is always marked owned, so the default selection can be applied.
        PlayerPrefs.SetInt("Market" + 0, 1);
        currentSet = PlayerPrefs.GetInt("CardSet", 0);

        // The child index equals the set index; a saved index at or beyond the child count throws.
        Image image = transform.GetChild(currentSet).GetComponent<Image>();
        image.color = selectedColor;

        ClickCardSet(currentSet);
    }

    public void ClickCardSet(int set)
    {
        if (PlayerPrefs.GetInt("Market" + set, 0) == 1)
        {
            // menu scroll
            transform.GetChild(currentSet).GetComponent<Image>().color = Color.white;
            currentSet = set;
            Image image = transform.GetChild(currentSet).GetComponent<Image>();
            image.color = selectedColor;

            // pool set changing
            Sprite newSprite = setSprites[set];
            System.Action<GameObject> changeCards = (GameObject go) => go.GetComponent<Card>().ChangeSetImage(newSprite);
            // Pools are keyed by card value as a string, and every pooled card of each value gets
            // the new set sprite.
            ObjectPool.Instance.ForEach("2", changeCards);
            ObjectPool.Instance.ForEach("4", changeCards);
            ObjectPool.Instance.ForEach("8", changeCards);
            ObjectPool.Instance.ForEach("16", changeCards);
            ObjectPool.Instance.ForEach("32", changeCards);
            ObjectPool.Instance.ForEach("64", changeCards);
            ObjectPool.Instance.ForEach("128", changeCards);
            ObjectPool.Instance.ForEach("256", changeCards);
            ObjectPool.Instance.ForEach("512", changeCards);
            ObjectPool.Instance.ForEach("1024", changeCards);
            ObjectPool.Instance.ForEach("2048", changeCards);

            // saving selected card set
            PlayerPrefs.SetInt("CardSet", currentSet);
        }
        else
        {
            selectedSet = set;
            Transform selected = transform.GetChild(set);

            // Child 1 of setPanel is the preview image.
            Image setImage = setPanel.transform.GetChild(1).GetComponent<Image>();
            setImage.sprite = selected.GetComponent<Image>().sprite;
            // Spins the preview around Y forever, one turn every 5 seconds; killing the tween
            // resets the rotation to identity.
            tweener = setImage.transform.DORotate(Vector3.up * 360.0f, 5.0f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear).OnKill(() => setImage.transform.rotation = Quaternion.identity);

            setPanel.SetActive(true);
        }
    }

    public void BuySet()
    {
        // A set costs 10 stars; for example, 12 stars leave 2 after buying.
        if (GameManager.Instance.Stars >= 10)
        {
            PlayerPrefs.SetInt("Market" + selectedSet, 1);
            GameManager.Instance.Stars -= 10;
            PlayerPrefs.SetInt("Stars", GameManager.Instance.Stars);
            ScreensManager.Instance.UpdateStars();
            // The set is now owned, so this call takes the owned branch and applies it.
            ClickCardSet(selectedSet);
            setPanel.SetActive(false);
        }
        else
        {
            getStarsPanel.SetActive(true);
        }
    }

    public void GetStars()
    {
        GameManager.Instance.starReward = true;
        GameManager.Instance.ShowRewarded();
    }

    public void StopTweener()
    {
        // Stops the preview spin, and the OnKill callback straightens the image.
        tweener.Kill();
    }
}
