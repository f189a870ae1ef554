/*
 * Player-level tests for the menu-bar hider, custom colour and size, rectangle bulldozing and the
 * pipette. Each drives the game through simulated mouse presses and UI button presses, then
 * advances frames so the game reacts. MouseAt, Tile, Press and ClickAt aim the camera at a tile's
 * centre and click it. Built places scenery through a builder and returns the one placed object on
 * that tile, so each test builds on tiles no other test uses.
 */
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Custom colours and size, select, bulldoze and pipette (J09, J10), with the mouse on the park's land in the region
// x 0..9, z 20..29 (tiles x 0..1 and 7..8, z 23..27: away from the land and building tests' objects).
public class SelectionTests
{
    static Park Park { get { return GameSession.Park; } }

    // the button beside the menu bar hides the bar's buttons (tools and windows) and shows them again
    [Fact]
    public void TheButtonBesideTheMenuBarHidesAndShowsItsButtons()
    {
        Assert.NotNull(Park);
        // Collected while the buttons are still active: GetComponentsInChildren without true skips
        // inactive objects, so gathering them after hiding would give an empty list and the later
        // checks would pass trivially.
        var buttons = UIMenuController.Instance.GetComponentsInChildren<UIMenuButton>();
        var hider = Object.FindObjectOfType<SideMenuHiderButton>().transform.Find("onClick").GetComponent<Button>();
        try
        {
            GameSession.Press(hider);
            Assert.True(Settings.Instance.sideMenuIsHidden);
            GameSession.Frames(300, () => buttons.All(b => !b.gameObject.activeSelf));
            Assert.All(buttons, b => Assert.False(b.gameObject.activeSelf));
        }
        finally
        {
            // Pressed in finally so the bar comes back even if an assertion above fails, keeping
            // the buttons usable for later tests.
            GameSession.Press(hider);
            GameSession.Frames(60);
        }
        Assert.False(Settings.Instance.sideMenuIsHidden);
        Assert.All(buttons, b => Assert.True(b.gameObject.activeSelf));
    }

    // the camera looks down on the region so the mouse can point at its tiles
    static void MouseAt(Vector3 world)
    {
        GameSession.Look(new Vector3(5f, 25f, 10f), new Vector3(5f, 0f, 22f), world);
    }

    static Vector3 Tile(int x, int z) { return new Vector3(x + 0.5f, Park.getTerrain(x, z).getHighestHeight(), z + 0.5f); }

    /// <summary>
    /// The frame after setting the button lets the game read the new button state before the next
    /// change.
    /// </summary>
    static void Press(int button, bool down) { Input.SetMouseButton(button, down); GameSession.Frames(1); }

    static void ClickAt(Vector3 world) { MouseAt(world); GameSession.Frames(3); Press(0, true); Press(0, false); }

    static Deco Built(BuildableObject item, int x, int z, Builder builder = null)
    {
        builder = builder ?? GameSession.Pick(item);
        GameSession.Frames(2);
        ClickAt(Tile(x, z));
        // Waits up to 120 frames. The builder counts as null once Unity has destroyed it, so a
        // builder that stays open simply uses up the wait.
        GameSession.Frames(120, () => builder == null);
        GameSession.CloseTool(builder); // a scenery builder stays open for the next one: the player closes the catalog
        // Single throws unless exactly one placed object stands on the tile. Previews are excluded
        // because the builder's ghost is also a Deco.
        return Object.FindObjectsOfType<Deco>().Single(o => !o.isPreview && Mathf.FloorToInt(o.transform.position.x) == x && Mathf.FloorToInt(o.transform.position.z) == z);
    }

    static Deco Scenery(System.Func<Deco, bool> which)
    {
        var park = Park;
        // Matching the exact type skips subclasses of Deco.
        return AssetManager.Instance.getDecoObjects().First(d => d.GetType() == typeof(Deco) && d.isAvailable() && which(d));
    }

    // J09 custom colours and size
    [Fact]
    public void ColourAndSizeChosenInTheCatalogEntryAreBuilt()
    {
        var tree = Scenery(d => d.GetComponent<CustomSize>() != null);
        var entry = GameSession.CatalogEntry<DecoBuilderTab, DecoBuilderEntry>("Scenery", tree);
        GameSession.Press(entry.GetComponentInChildren<UIColorPickerButton>().GetComponentInChildren<Button>());
        var picker = Object.FindObjectOfType<ColorPickerWindow>();
        // Zeroing green and blue turns the first colour red (1, 0, 0), given that it starts as
        // white, the value it is reset to below.
        picker.greenSlider.value = 0f;
        picker.blueSlider.value = 0f;
        GameSession.Press(entry.GetComponentInChildren<UISizeChangerButton>().GetComponent<Toggle>());
        Object.FindObjectOfType<SizeChangerWindow>().sizeSlider.value = 1.5f;
        var built = Built(tree, 0, 26, GameSession.Pick(entry));
        var colors = built.GetComponent<CustomColors>().getColors();
        var block = new MaterialPropertyBlock();
        built.GetComponentInChildren<Renderer>().GetPropertyBlock(block);
        var scale = built.transform.localScale;
        // The catalog's colour and size choices are set on the prefab itself. They are restored
        // before the assertions so that a failure cannot leave the next scenery built red or
        // enlarged.
        tree.GetComponent<CustomColors>().setColor(Color.white, 0);
        tree.GetComponent<CustomSize>().setValue(1f);
        Assert.Equal(Color.red, colors[0]);
        // The renderer's property block shows that the colour reached the material, not only the
        // component.
        Assert.Equal(Color.red, block.GetColor("_CustomColor1"));
        Assert.Equal(Vector3.one * 1.5f, scale);
    }

    // J10 select, bulldoze
    [Fact]
    public void BulldozerRectangleRemovesTheObjectsAndRefundsThem()
    {
        var park = Park;
        var deco = Scenery(d => true);
        var built = new[] { Built(deco, 7, 26), Built(deco, 8, 27) };
        // (8, 25) lies outside the drag from (7, 26) to (8, 27), so this object must survive.
        var spared = Built(deco, 8, 25);
        float refund = built.Sum(b => b.getRealPrice());
        var button = UIMenuController.Instance.GetComponentInChildren<UIMenuToolButton>(); // the menu bar's bulldozer
        GameSession.Press(button.GetComponent<Toggle>());
        GameSession.Frames(1);
        Assert.True(refund > 0f);
        MouseAt(Tile(7, 26)); GameSession.Frames(1);
        Press(0, true);
        MouseAt(Tile(8, 27)); GameSession.Frames(1);
        Press(0, false);
        var bubble = Object.FindObjectsOfType<ConfirmationBubble>().Last();
        var month = park.parkInfo.getMonthlyTransactions().Last();
        // Read before confirming, so the assertion below sees only this bulldozing. It expects the
        // refund to be added to the construction sum.
        float construction = month.getSum(MonthlyTransactions.Transaction.CONSTRUCTION);
        GameSession.Press(bubble.transform.Find("confirm").GetComponent<Button>());
        GameSession.Frames(3);
        GameSession.Press(button.GetComponent<Toggle>());
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
        // see.
        Assert.All(built, b => Assert.True(b == null));
        Assert.True(spared != null);
        Assert.Equal(construction + refund, month.getSum(MonthlyTransactions.Transaction.CONSTRUCTION), 1);
    }

    // J10 pipette
    [Fact]
    public void PipetteCopiesAnObjectWithItsColoursIntoItsBuilder()
    {
        var source = Built(Scenery(d => d.GetComponent<CustomColors>() != null), 1, 23);
        source.GetComponent<CustomColors>().setColor(Color.blue, 1);
        var window = GameSession.OpenFromMenu("Scenery");
        GameSession.Press(window.GetComponentInChildren<ObjectPipetteButton>(true).transform.Find("objectPipetteButtonClick").GetComponent<Button>()); // the scenery window's pipette
        GameSession.Frames(1);
        // Raised almost a tile so the click hits the object rather than the terrain it stands on.
        ClickAt(Tile(1, 23) + Vector3.up * 0.99f);
        var builder = Object.FindObjectOfType<Builder>();
        GameSession.Frames(2);
        ClickAt(Tile(1, 24));
        var copy = Object.FindObjectsOfType<Deco>().Single(o => !o.isPreview && Mathf.FloorToInt(o.transform.position.x) == 1 && Mathf.FloorToInt(o.transform.position.z) == 24);
        window.GetComponentInParent<UIWindowFrame>().close();
        GameSession.Frames(1);
        Assert.Equal(source.getReferenceName(), copy.getReferenceName());
        // Colour index 1 was set to blue on the placed object only, so this shows the pipette
        // copies the object's own colours, not the prefab's.
        Assert.Equal(Color.blue, copy.GetComponent<CustomColors>().getColors()[1]);
    }
}
