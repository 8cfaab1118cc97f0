/*
 * Shop item tile that charges gold when the player steps on it. Its price comes from PRICES by id,
 * and AddPrice draws a label. Collect goes through Purchase; if gold is short, a pay wall pops up
 * and the price stays. Shield items spawn their item through PauseSpawn and then remove
 * themselves; Kill drops the label and step trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class Purchasable : Tile {
    /// <summary>
    /// Keyed by tile id; AddPrice throws for an id missing here.
    /// </summary>
    public static Dictionary<string, int> PRICES = new Dictionary<string, int> {
        {"Axe", 5},
        {"Bow", 5},
        {"Daggers", 3},
        {"Hammer", 10},
        {"Spear", 10},
        {"ShieldShop", 10},
        {"ShieldWoodShop", 5},
    };
    
    public int price;
    public SpriteRenderer priceRenderer;
    public DepthSorter priceDepthSorter;
    
    public Purchasable(string id, int x, int y) : base(id, x, y, "entity") {
        switch (this.id) {
            case "ShieldWoodShop": {
                spawned = "ShieldWood";
                break;
            }
            case "ShieldShop": {
                spawned = "Shield";
                break;
            }
        }
        // Registered here and removed in Kill with the same delegate.
        Map.map.AddStepTrigger(pos, Collect);
    }

    public virtual void Collect(Tile t, bool entering) {
        if (entering) {
            // Only the player triggers a buy, and only while a price remains, so a paid item does
            // nothing on later steps.
            if (t.id == "Player" && price > 0 && Purchase()) {
                if (spawned != null) {
                    PauseSpawn.Setup(pos, spawned);
                    spawned = null;
                    Kill();
                }
            }
        }
    }

    public virtual bool Purchase() {
        if (GameController.BuyWithGold(price)) {
            price = 0;
            Map.map.Purchase();
            RemovePrice();
            return true;
        }
        // The pay wall opens only when no popup or screen transition is already showing.
        if (PopUp.activePopUp == null && TransitionCanvas.current == null) {
            PopUp.CreatePopUp(PopUp.ID.PAY_WALL, Tile.gc.popUpHolder.transform);
        }
        return false;
    }

    public virtual void AddPrice(Tile.Dir dir) {
        price = PRICES[id];
        Sprite sprite = null;
        // Labels exist only for prices 3, 5 and 10; any other price is still charged but gets no
        // label.
        switch (price) {
            case 3: sprite = Lib.inst.price3; break;
            case 5: sprite = Lib.inst.price5; break;
            case 10: sprite = Lib.inst.price10; break;
            default: return;
        }
        priceRenderer = gc.CreateSpriteObj(sprite, ToVector3(dir), "tile", "shopPrice" + price);
        priceDepthSorter = DepthSorter.last;
        priceDepthSorter.zPos = ARROW_Z;
    }

    public virtual void RemovePrice() {
        gc.DestroySpriteObj(priceRenderer, priceDepthSorter);
        priceRenderer = null;
        priceDepthSorter = null;
    }

    public override void Kill(bool pool = true) {
        if (priceRenderer != null) {
            RemovePrice();
        }
        Map.map.RemoveStepTrigger(pos, Collect);
        base.Kill(pool);
    }
}
