/*
 * Path attachment that shows scrolling text and carries six no-entry flags, one for guests and one
 * for each of five employee kinds. Text and flags are saved properties. Each setter stores its
 * value and refreshes the display, and Start pushes both once the object is live. The text turns
 * red when any flag is set and white otherwise. Loading a savegame older than version 23 copies a
 * single combined employee flag onto all five employee flags.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class PathTextSign : PathAttachment
{
    protected ScrollingSignText scrollingSignText;
    
    [Serialized]
    public string text { get; private set; }
    
    [Serialized]
    public bool isNoEntryForGuests { get; private set; }
    [Serialized]
    public bool isNoEntryForJanitors { get; private set; }
    [Serialized]
    public bool isNoEntryForHaulers { get; private set; }
    [Serialized]
    public bool isNoEntryForMechanics { get; private set; }
    [Serialized]
    public bool isNoEntryForSecurity { get; private set; }
    [Serialized]
    public bool isNoEntryForEntertainers { get; private set; }
    
    [NonSerialized] public bool canChangeText = true;
    
    protected override void Awake()
    {
        base.Awake();

        // Fetched here and used by every display update, so the setters must not run before Awake.
        scrollingSignText = GetComponentInChildren<ScrollingSignText>();
    }

    public override void Start()
    {
        base.Start();

        updateSignText();
        updateSignColor();
    }

    public override int getFacingDirection()
    {
        return -1;
    }
    
    public void setText(string text)
    {
        // The same text leaves the display untouched.
        if (this.text == text)
        {
            return;
        }
        
        this.text = text;
        updateSignText();
    }
    
    public void setTextColor(Color color)
    {
        scrollingSignText.setTextColor(color);
    }

    public override void onOpenInfoWindow()
    {
        // With canChangeText false, opening the sign shows no editing window.
        if (!canChangeText)
        {
            return;
        }
        
        PathTextSignInfoWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<PathTextSignInfoWindow>(UIAssetManager.Instance.pathTextSignInfoWindowGO, this);
        window.setObject(this);
    }

    void updateSignText()
    {
        scrollingSignText.setText(text);
    }

    void updateSignColor()
    {
        // Any single flag makes the text red; e.g. only haulers barred gives red, and no flags
        // gives white.
        if(this.isNoEntryForGuests || this.isNoEntryForJanitors || this.isNoEntryForHaulers ||
        this.isNoEntryForMechanics || this.isNoEntryForSecurity || this.isNoEntryForEntertainers)
        {
            setTextColor(Color.red);
        }
        else
        {
            setTextColor(Color.white);
        }
    }

    public void setIsNoEntryForGuests(bool isNoEntryForGuests)
    {
        this.isNoEntryForGuests = isNoEntryForGuests;
        updateSignColor();
    }
    
    public void setIsNoEntryForJanitors(bool noEntry)
    {
        isNoEntryForJanitors = noEntry;
        updateSignColor();
    }

    public void setIsNoEntryForHaulers(bool noEntry)
    {
        isNoEntryForHaulers = noEntry;
        updateSignColor();
    }

    public void setIsNoEntryForMechanics(bool noEntry)
    {
        isNoEntryForMechanics = noEntry;
        updateSignColor();
    }

    public void setIsNoEntryForSecurity(bool noEntry)
    {
        isNoEntryForSecurity = noEntry;
        updateSignColor();
    }

    public void setIsNoEntryForEntertainers(bool noEntry)
    {
        isNoEntryForEntertainers = noEntry;
        updateSignColor();
    }

    public override bool isVandalizable()
    {
        return false;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        
        // The guest flag keeps its loaded value; e.g. an old save with isNoEntryForEmployees true
        // bars janitors, haulers, mechanics, security and entertainers.
        if (context.header.savegameVersion < 23 && values.ContainsKey("isNoEntryForEmployees"))
        {
            bool noEntry = (bool) values["isNoEntryForEmployees"];
            isNoEntryForJanitors = noEntry;
            isNoEntryForHaulers = noEntry;
            isNoEntryForMechanics = noEntry;
            isNoEntryForSecurity = noEntry;
            isNoEntryForEntertainers = noEntry;
        }
    }
}
