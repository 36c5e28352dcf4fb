using System;
using UnityEngine;

/// <summary>
/// A card of a given value (-1 wild, -2 flame). The player drags a carriable card with the mouse
/// and drops it on a pile, on the discard object or back at the start slot.
/// </summary>
public class Card : MonoBehaviour, ICarriable
{
    public int cardValue;
    public bool CanCarry;
    public GameObject Glow;

    // The set's picture is drawn at a card's sorting order and its value one above, so a card
    // takes two orders.
    public SpriteRenderer setRenderer;
    public SpriteRenderer valueRenderer;

    private CarryMode carryMode = CarryMode.IDLE;

    /// <summary>
    /// Makes the card carriable and hittable again; the engine calls it on each activation.
    /// </summary>
    public void OnEnable()
    {
        CanCarry = true;
        GetComponent<Collider2D>().enabled = true;
    }

    /// <summary>
    /// The card takes no drop and can't be picked up.
    /// </summary>
    public void DisableCard()
    {
        CanCarry = false;
        GetComponent<Collider2D>().enabled = false;
    }

    public void ChangeOrder(int order)
    {
        setRenderer.sortingOrder = order;
        valueRenderer.sortingOrder = order + 1;
    }

    public int GetOrder()
    {
        return setRenderer.sortingOrder;
    }

    public void ChangeSetImage(Sprite sprite)
    {
        setRenderer.sprite = sprite;
    }

    private void OnMouseDown()
    {
        if (CanCarry && GameManager.Instance.AllowInput)
        {
            carryMode = CarryMode.CARRY;
        }
    }

    private void OnMouseDrag()
    {
        if (carryMode == CarryMode.CARRY)
        {
            transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
    }

    private void OnMouseUp()
    {
        if (carryMode == CarryMode.CARRY)
        {
            carryMode = CarryMode.IDLE;
            DropCarriable(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        }
    }

    /// <summary>
    /// Hands the card to the game by what lies under the pointer: a pile's empty base, a pile's top
    /// card (found by its column), the discard object, or else nothing, which sends it back.
    /// </summary>
    public void DropCarriable(Vector3 mousePosition)
    {
        GameManager game = GameManager.Instance;
        foreach (Collider2D hit in Physics2D.OverlapPointAll(mousePosition))
        {
            if (hit.gameObject == gameObject)
            {
                continue;
            }

            int pileBase = Array.IndexOf(game.pileTransforms, hit.transform);
            if (pileBase >= 0)
            {
                // DropToPile runs on GameManager, since this card is switched off during merges.
                game.StartCoroutine(game.DropToPile(this, pileBase, true));
                return;
            }

            if (hit.GetComponent<Card>())
            {
                int pile = Array.FindIndex(game.pileTransforms, p => p.position.x == hit.transform.position.x);
                game.StartCoroutine(game.DropToPile(this, pile));
                return;
            }

            if (hit.gameObject == game.discardObject)
            {
                if (!game.Discard(gameObject))
                {
                    game.DiscardRewarded();
                    game.DropToStart(transform);
                }
                return;
            }
        }

        game.DropToStart(transform);
    }
}
