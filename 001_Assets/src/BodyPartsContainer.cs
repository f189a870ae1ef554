/*
 * Holds the prefabs and wearable products a character can be built from, as an asset that can
 * defer to a parent asset. Each counter and getter uses its own array unless inherit is true, a
 * parent is set and its own array is empty. In that case it asks the parent, which may in turn
 * defer further up the chain. OnEnable splits the accessories into head and face lists, which the
 * head-item and face-item calls read.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu()]
public class BodyPartsContainer : ScriptableObject {
    
    #pragma warning disable 0649
    /// <summary>
    /// Parent asset, consulted per category only when this asset's own array for that category is
    /// empty.
    /// </summary>
    [SerializeField] private BodyPartsContainer inheritedBodyParts;
    [SerializeField] GameObject[] hairstyles;
    [SerializeField] GameObject[] heads;
    [SerializeField] GameObject[] torsos;
    [SerializeField] GameObject[] legs;
    [SerializeField] WearableProduct[] accessories;
    #pragma warning restore 0649
    
    /// <summary>
    /// These are assigned only in OnEnable, from accessories, and stay unset when accessories is
    /// null.
    /// </summary>
    WearableProduct[] headItems;
    WearableProduct[] faceItems;
    
    public void OnEnable()
    {
        if (accessories != null)
        {
            this.headItems = this.getItemsForBodyLocation(WearableProduct.BodyLocation.HEAD);
            this.faceItems = this.getItemsForBodyLocation(WearableProduct.BodyLocation.FACE);
        }
    }
    
    private WearableProduct[] getItemsForBodyLocation(WearableProduct.BodyLocation bodyLocation)
    {
        List<WearableProduct> items = new List<WearableProduct>();
        // Keeps the accessories' order, so indexes into the result follow their order in the
        // accessories array.
        foreach (WearableProduct item in this.accessories)
        {
            if (item.bodyLocation == bodyLocation)
            {
                items.Add(item);
            }
        }
        
        return items.ToArray();
    }
    
    public int getHairstylesCount(bool inherit = true)
    {
        // A non-empty own array always wins, even if the parent has more entries; passing false
        // reports only this asset's own count.
        if (inherit && inheritedBodyParts != null && hairstyles.Length <= 0)
            return inheritedBodyParts.getHairstylesCount(true);
        else
            return hairstyles.Length;
    }
    
    public int getHeadsCount(bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && heads.Length <= 0)
            return inheritedBodyParts.getHeadsCount(true);
        else
            return heads.Length;
    }
    
    public int getTorsosCount(bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && torsos.Length <= 0)
            return inheritedBodyParts.getTorsosCount(true);
        else
            return torsos.Length;
    }
    
    public int getLegsCount(bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && legs.Length <= 0)
            return inheritedBodyParts.getLegsCount(true);
        else
            return legs.Length;
    }
    
    /// <summary>
    /// Counts every accessory, whatever its body location.
    /// </summary>
    public int getAccessoriesCount(bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && accessories.Length <= 0)
            return inheritedBodyParts.getAccessoriesCount(true);
        else
            return accessories.Length;
    }
    
    public int getHeadItemsCount(bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && headItems.Length <= 0)
            return inheritedBodyParts.getHeadItemsCount(true);
        else
            return headItems.Length;
    }
    
    public int getFaceItemsCount(bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && faceItems.Length <= 0)
            return inheritedBodyParts.getFaceItemsCount(true);
        else
            return faceItems.Length;
    }
    
    public GameObject getHairstyle(int index, bool inherit = true)
    {
        // Delegation passes the index unchanged, so the parent clamps it against its own count.
        if (inherit && inheritedBodyParts != null && hairstyles.Length <= 0)
            return inheritedBodyParts.getHairstyle(index, true);
        
        // Clamping uses this asset's own count, matching the array being indexed: with 3
        // hairstyles, index 5 becomes 2 and -1 becomes 0.
        index = Mathf.Clamp(index, 0, this.getHairstylesCount(false) - 1);
        return this.hairstyles[index];
    }
    
    public GameObject getHead(int index, bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && heads.Length <= 0)
            return inheritedBodyParts.getHead(index, true);
        
        index = Mathf.Clamp(index, 0, this.getHeadsCount(false) - 1);
        return this.heads[index];
    }
    
    public GameObject getTorso(int index, bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && torsos.Length <= 0)
            return inheritedBodyParts.getTorso(index, true);
        
        index = Mathf.Clamp(index, 0, this.getTorsosCount(false) - 1);
        return this.torsos[index];
    }
    
    public GameObject getLegs(int index, bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && legs.Length <= 0)
            return inheritedBodyParts.getLegs(index, true);
        
        index = Mathf.Clamp(index, 0, this.getLegsCount(false) - 1);
        return this.legs[index];
    }
    
    public WearableProduct getAccessory(int index, bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && accessories.Length <= 0)
            return inheritedBodyParts.getAccessory(index, true);
        
        index = Mathf.Clamp(index, 0, this.getAccessoriesCount(false) - 1);
        return this.accessories[index];
    }
    
    public WearableProduct getHeadItem(int index, bool inherit = true)
    {
        // Head items fall back on their own emptiness, not on whether the accessories array as a
        // whole is empty.
        if (inherit && inheritedBodyParts != null && headItems.Length <= 0)
            return inheritedBodyParts.getHeadItem(index, true);
        
        index = Mathf.Clamp(index, 0, this.getHeadItemsCount(false) - 1);
        return this.headItems[index];
    }
    
    public WearableProduct getFaceItem(int index, bool inherit = true)
    {
        if (inherit && inheritedBodyParts != null && faceItems.Length <= 0)
            return inheritedBodyParts.getFaceItem(index, true);
        
        index = Mathf.Clamp(index, 0, this.getFaceItemsCount(false) - 1);
        return this.faceItems[index];
    }
}
