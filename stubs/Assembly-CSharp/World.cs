// Stand-in of the game: the local player, a chest, their inventories, the recipes the player knows
// and the game's texts, holding the data that the host gives them.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width;
    private readonly int m_height;

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;

    /// <summary>
    /// The game redraws its grids here; the stand-in's screens read the items when they are shown.
    /// </summary>
    public void Changed()
    {
    }
}

public class Player
{
    public static Player m_localPlayer;
    private readonly Inventory m_inventory;
    public List<Recipe> m_knownRecipes = new List<Recipe>();
    public bool m_teleporting;

    public Player(int inventoryHeight)
    {
        m_inventory = new Inventory(8, inventoryHeight);
    }

    public Inventory GetInventory() => m_inventory;
    public bool IsTeleporting() => m_teleporting;
}

public class Container
{
    private readonly Inventory m_inventory = new Inventory(8, 4);
    /// <summary>False until the chest's owner hands it over.</summary>
    public bool m_owned;

    public bool IsOwner() => m_owned;
    public Inventory GetInventory() => m_inventory;
}

public class Recipe
{
    public ItemDrop.ItemData m_item;
}

public class Localization
{
    public static Localization instance;
    private readonly Dictionary<string, string> m_words;

    public Localization(Dictionary<string, string> words)
    {
        m_words = words;
    }

    /// <summary>
    /// Turns each known $token into its text; unknown tokens stay as they are.
    /// </summary>
    public string Localize(string text)
    {
        return Regex.Replace(text ?? string.Empty, @"\$\w+", match => m_words.TryGetValue(match.Value, out string word) ? word : match.Value);
    }
}
