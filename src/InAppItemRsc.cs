/*
 * Holds one purchasable item parsed from a JSON text asset and builds its localized title and
 * description. The constructor parses the asset through ParseRsc. InAppManager reads the fields,
 * registers the item with the store, and later overwrites Price and MarketPrice from market data.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * Resource describing an item than can be bought
 */
public class InAppItemRsc
{
    //
    // Types
    //
    public enum EItemType
    {
        INVALID,
        CONSUMABLE,
        UNIQUE,
        OFFER
    }

    //
    // Members
    //
    public EItemType ItemType;
    public string    UID = string.Empty;
    public int       Value;
    public float     Parameter;
    public float     Price;

    // Google play informations
    public string   MarketUID = string.Empty;
    /// <summary>
    /// Localized price string from the market, filled in by InAppManager after a market refresh and
    /// empty until then.
    /// </summary>
    public string   MarketPrice = string.Empty;

    #region Methods

    public InAppItemRsc(TextAsset _Rsc)
    {
        Dictionary<string, object> xRsc = MiniJSON.Json.Deserialize(_Rsc.text) as Dictionary<string, object>;
        ParseRsc(xRsc);
    }

    // translate
    public string GetTitle()
    {
        return Singleton<Main>.Instance.Text.Get(UID.ToLower() + "_title");
    }

    /// <summary>
    /// The parameter is shown as a whole multiplier. Parameter 200 gives (200 + 100) / 100 = 3, and
    /// 50 gives 150 / 100 = 1 after integer division.
    /// </summary>
    public string GetDesc()
    {
        int xParam = (int)(Parameter + 100f) / 100;
        if(UID.Contains("gold_pack"))
        {
            // Gold packs split Value into the part the price buys at the gold_pack_01 rate and a
            // bonus. With GoldUnitValue 100, Price 4.99 and Value 600, the reserved part is 499
            // and the free part 101. A free part of 2 or less shows only the total.
            int xReservedValue = Mathf.RoundToInt(Price * InAppManager.GoldUnitValue);
            if(xReservedValue > Value)
            {
                xReservedValue = Value;
            }

            int xFreeValue = Value - xReservedValue;
            if(xFreeValue > 2)
            {
                return Singleton<Main>.Instance.Text.GetTagged("gold_pack_desc", new string[]{"value", "<color=#ffff00ff>" + Value.ToString() + "</color> (" + xReservedValue.ToString() + "+<color=#00ff00ff>" + xFreeValue.ToString() + "</color>)"});
            }
            else
            {
                return Singleton<Main>.Instance.Text.GetTagged("gold_pack_desc", new string[]{"value", "<color=#ffff00ff>" + Value.ToString() + "</color>"});
            }
        }
        else if(UID.Contains("xp_pack"))
        {
            return Singleton<Main>.Instance.Text.GetTagged("xp_pack_desc", new string[]{"param", xParam.ToString()});
        }

        return Singleton<Main>.Instance.Text.GetTagged(UID.ToLower() + "_desc", new string[]{"value", Value.ToString(), "param", xParam.ToString()});
    }

    // Parse data events
    private void ParseRsc(Dictionary<string, object> _Data)
    {
        // Unique ID
        object xValue;
        // uid and type are required. If either is missing or the type is unknown, parsing stops
        // with INVALID and the later fields keep their defaults. value, param and price fall back
        // to zero when absent.
        if (_Data.TryGetValue("uid", out xValue))
        {
            UID = System.Convert.ToString(xValue);
        }
        else
        {
            Debug.LogError("Missing IAP UID!");
            ItemType = EItemType.INVALID;
            return;
        }

        // Type
        if (_Data.TryGetValue("type", out xValue))
        {
            string xType = System.Convert.ToString(xValue).ToLower();
            if (xType == "consumable")
            {
                ItemType = EItemType.CONSUMABLE;
            }
            else if (xType == "unique")
            {
                ItemType = EItemType.UNIQUE;
            }
            else if(xType == "offer")
            {
                ItemType = EItemType.OFFER;
            }
            else
            {
                Debug.LogError("Unknown store item type: " + xType);
                ItemType = EItemType.INVALID;
                return;
            }
        }
        else
        {
            Debug.LogError("Missing store item type!");
            ItemType = EItemType.INVALID;
            return;
        }

        // Value
        if (_Data.TryGetValue("value", out xValue))
        {
            Value = System.Convert.ToInt32(xValue);
        }
        else
        {
            Value = 0;
        }
        
        if (_Data.TryGetValue("param", out xValue))
        {
            Parameter = System.Convert.ToSingle(xValue);
        }
        else
        {
            Parameter = 0.0f;
        }

        // Price
        if (_Data.TryGetValue("price", out xValue))
        {
            Price = System.Convert.ToSingle(xValue);
        }
        else
        {
            Debug.LogWarning("Store item " + UID + " has no price");
            Price = 0;
        }

        // Get google UID
        if (_Data.TryGetValue("google", out xValue))
        {
            MarketUID = System.Convert.ToString(xValue);
        }

        // A market id shorter than two characters on a consumable or unique item is replaced by
        // the item's own UID. Offers keep whatever was read.
        if (MarketUID.Length < 2)
        {
            if(ItemType == EItemType.CONSUMABLE || ItemType == EItemType.UNIQUE)
            {
                Debug.LogError("Missing store uid for item " + UID);
                MarketUID = UID;
            }
        }
    }
    #endregion
}
