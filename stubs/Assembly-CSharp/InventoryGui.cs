// Stand-in of the game: the inventory screen, built when it is created as the game's prefab has it
// (the player's grid, the chest panel with its stack-all button, the crafting panel and its recipe
// list), with the members that the plug-in reaches by name. Nothing is drawn.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Container m_currentContainer;
    public GameObject m_dragItem;
    public Button m_stackAllButton;
    public InventoryGrid m_playerGrid;
    public RectTransform m_recipeListRoot;
    public Image m_recipeListScroll;
    public TextMeshProUGUI m_recipeName;
    public float m_recipeListSpace = 32f;
    public List<RecipeEntry> m_availableRecipes = new List<RecipeEntry>();
    private bool m_visible;

    public class RecipeEntry
    {
        public ItemDrop.ItemData ItemData;
        public GameObject InterfaceElement;
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    private void Awake()
    {
        instance = this;
        RectTransform root = (RectTransform)transform;
        root.sizeDelta = new Vector2(1920f, 1080f);
        RectTransform player = Panel("Player", root, new Vector2(-400f, -150f), new Vector2(600f, 300f));
        m_playerGrid = Stretch(Panel("PlayerGrid", player, Vector2.zero, Vector2.zero), 0f, 1f, -40f).gameObject.AddComponent<InventoryGrid>();
        RectTransform chest = Panel("Container", root, new Vector2(400f, -150f), new Vector2(600f, 300f));
        m_stackAllButton = CreateStackAllButton(chest);
        RectTransform crafting = Panel("Crafting", root, new Vector2(0f, 250f), new Vector2(500f, 400f));
        RectTransform listArea = Stretch(Panel("RecipeList", crafting, Vector2.zero, Vector2.zero), 0f, 0.6f, -10f);
        m_recipeListRoot = Stretch(Panel("ListRoot", listArea, Vector2.zero, Vector2.zero), 0f, 1f, 0f);
        m_recipeListScroll = Stretch(Panel("Scrollbar", crafting, Vector2.zero, Vector2.zero), 0.6f, 0.64f, -10f).gameObject.AddComponent<Image>();
        m_recipeName = Stretch(Panel("RecipeName", crafting, Vector2.zero, Vector2.zero), 0.65f, 1f, -10f).gameObject.AddComponent<TextMeshProUGUI>();
        m_recipeName.font = new TMP_FontAsset { name = "Texto" };
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void Show(Container container)
    {
        m_visible = true;
        m_currentContainer = container;
        UpdateCraftingPanel(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        SetupDragItem(null, null, 1);
    }

    /// <summary>
    /// Picks up an item to drag; a null item drops the one being dragged.
    /// </summary>
    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragItem != null) Destroy(m_dragItem);
        m_dragItem = null;
        if (item != null) m_dragItem = Panel("DragItem", transform, Vector2.zero, new Vector2(64f, 64f)).gameObject;
    }

    public void UpdateCraftingPanel(bool focusView)
    {
        Player player = Player.m_localPlayer;
        UpdateRecipeList(player == null ? new List<Recipe>() : new List<Recipe>(player.m_knownRecipes));
    }

    /// <summary>
    /// Rebuilds the list: an element a recipe under m_recipeListRoot, showing its item's name,
    /// entry i at (0, -i x m_recipeListSpace).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        foreach (RecipeEntry entry in m_availableRecipes) Destroy(entry.InterfaceElement);
        m_availableRecipes.Clear();
        foreach (Recipe recipe in recipes)
        {
            RectTransform element = Panel("RecipeElement", m_recipeListRoot, Vector2.zero, new Vector2(0f, m_recipeListSpace - 2f));
            element.anchorMin = new Vector2(0f, 1f);
            element.anchorMax = Vector2.one;
            element.pivot = new Vector2(0f, 1f);
            element.anchoredPosition = new Vector2(0f, -m_availableRecipes.Count * m_recipeListSpace);
            TextMeshProUGUI name = Stretch(Panel("name", element, Vector2.zero, Vector2.zero), 0f, 1f, 0f).gameObject.AddComponent<TextMeshProUGUI>();
            name.text = Localization.instance.Localize(recipe.m_item.m_shared.m_name);
            m_availableRecipes.Add(new RecipeEntry { ItemData = recipe.m_item, InterfaceElement = element.gameObject });
        }
    }

    private static Button CreateStackAllButton(RectTransform chest)
    {
        RectTransform rect = Panel("StackAll", chest, Vector2.zero, new Vector2(80f, 30f));
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.zero;
        rect.anchoredPosition = new Vector2(60f, 25f);
        rect.gameObject.AddComponent<Image>();
        rect.gameObject.AddComponent<UITooltip>().m_text = "Empilhar tudo";
        RectTransform label = Stretch(Panel("Text", rect, Vector2.zero, Vector2.zero), 0f, 1f, 0f);
        label.gameObject.AddComponent<TextMeshProUGUI>().text = "Empilhar";
        label.gameObject.AddComponent<Localize>();
        Panel("gamepad_hint", rect, Vector2.zero, new Vector2(20f, 20f));
        return rect.gameObject.AddComponent<Button>();
    }

    private static RectTransform Panel(string name, Transform parent, Vector2 position, Vector2 size)
    {
        RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    /// <summary>
    /// Fills the parent between two horizontal anchors, with a 10 margin at the sides and bottom
    /// and the given top offset.
    /// </summary>
    private static RectTransform Stretch(RectTransform rect, float minX, float maxX, float top)
    {
        rect.anchorMin = new Vector2(minX, 0f);
        rect.anchorMax = new Vector2(maxX, 1f);
        rect.offsetMin = new Vector2(10f, 10f);
        rect.offsetMax = new Vector2(-10f, top);
        return rect;
    }
}

public class InventoryGrid : MonoBehaviour
{
    /// <summary>The slot under the pointer; null when the pointer is off the grid.</summary>
    public Vector2i? m_hoveredSlot;
}

public class Localize : MonoBehaviour
{
}

public class UITooltip : MonoBehaviour
{
    public string m_text = string.Empty;
}
