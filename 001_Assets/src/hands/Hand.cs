/*
 * Holds one item for one hand of a person and keeps the carried item's visibility in step with
 * that person. Setting ItemInHand hides the old item and notifies the person; the two helper
 * methods clear the hand without both effects.
 */
using UnityEngine;

public class Hand
{
    public enum Side
    {
        LEFT,
        RIGHT
    }

    private Item __itemInHand;

    public Item ItemInHand
    {
        get
        {
            return __itemInHand;
        }
        set
        {
            // Assigning the same item again does nothing, so the person is notified only on a real
            // change.
            if (__itemInHand != value)
            {
                if (__itemInHand != null)
                {
                    __itemInHand.hide();
                }
                __itemInHand = value;
                person.onChangeCarriedItem(this);
            }
        }
    }

    public bool IsCarryingItemInHand
    {
        get
        {
            return __itemInHand != null;
        }
    }

    public Transform transform { get; private set; }

    public int animationParamIsCarryingItem { get; private set; }

    public int animationParamIsCarryingTool { get; private set; }

    public Person person { get; private set; }

    public Hand(Transform transform, Person person, int animationParamIsCarryingItem, int animationParamIsCarryingTool)
    {
        this.transform = transform;
        this.person = person;
        this.animationParamIsCarryingItem = animationParamIsCarryingItem;
        this.animationParamIsCarryingTool = animationParamIsCarryingTool;
    }

    /// <summary>
    /// Hides and clears the item without calling onChangeCarriedItem, updating only this hand's
    /// animator flag, which is then always false.
    /// </summary>
    public void dontCarryAnyItemInHand()
    {
        if (__itemInHand != null)
        {
            __itemInHand.hide();
            __itemInHand = null;
        }
        person.animator.SetBool(animationParamIsCarryingItem, IsCarryingItemInHand);
    }

    /// <summary>
    /// Clears the hand but leaves the item visible, then notifies the person so they can react to
    /// the empty hand.
    /// </summary>
    public void detachItemWithoutHiding()
    {
        __itemInHand = null;
        person.onChangeCarriedItem(this);
    }
}
