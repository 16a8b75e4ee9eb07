/*
 * Exercises the crafting panel through a Host that the constructor opens: it types a search,
 * clicks the category and sort buttons, switches the language and reads tooltips, and checks the
 * recipe names and button labels after each step. Recipes show Portuguese names while their
 * internal IDs stay English. With no filter, order or query the list keeps the game's own order.
 */
using UnityEngine;
using Xunit;

namespace OrdemDoArtesao.Tests
{
    public class CraftingTests : HostTest
    {
        /// <summary>
        /// The game's own recipe order, expected whenever no filter, order or query applies.
        /// </summary>
        private const string GameOrder = "Madeira, Pedra, Resina, Amoras, Pão, Clava, Arco, Flecha, Elmo, Túnica, Martelo, Picareta, Troféu, Moedas";

        public CraftingTests()
        {
            Host.Open(false);
        }

        [Fact]
        public void SearchFiltersByDisplayNameOrInternalId()
        {
            Host.Type("MAD");
            string byName = Host.Recipes();
            // Case and surrounding spaces are ignored, and the English internal ID matches as well
            // as the shown name.
            Host.Type(" pickaxe ");

            Assert.Equal("Madeira", byName);
            Assert.Equal("Picareta", Host.Recipes());
        }

        [Fact]
        public void CategoryButtonCyclesTheFilter()
        {
            Host.Click("FiltroCategoria");
            string weapons = Host.Labels() + " " + Host.Recipes();
            for (int click = 0; click < 6; click++) Host.Click("FiltroCategoria");

            // EndsWith, because Labels lists the four organize buttons first as "Name: text"
            // pairs.
            Assert.EndsWith("FiltroCategoria: Armas, OrdemReceitas: Padrão Clava, Arco, Flecha", weapons);
            Assert.Contains("FiltroCategoria: Todos", Host.Labels());
            Assert.Equal(GameOrder, Host.Recipes());
        }

        [Fact]
        public void SortButtonCyclesTheOrder()
        {
            Host.Click("OrdemReceitas");

            Assert.Contains("OrdemReceitas: A-Z", Host.Labels());
            // Accents sort with their base letter: Pão falls between Moedas and Pedra, and Troféu
            // comes before Túnica.
            Assert.Equal("Amoras, Arco, Clava, Elmo, Flecha, Madeira, Martelo, Moedas, Pão, Pedra, Picareta, Resina, Troféu, Túnica", Host.Recipes());
        }

        [Fact]
        public void TooltipEndsWithTheInternalIdOnce()
        {
            ItemDrop.ItemData wood = Host.Give(Host.Player.GetInventory(), "Wood", 2);

            // 4.0 is a stack of two at 2.0 each; the ID line appears once even though GetTooltip()
            // passes through the patched static overload.
            Assert.Equal("Madeira\nWeight: 4.0\n<color=#8F9AA3><size=80%>ID interno: Wood</size></color>", wood.GetTooltip());
            Assert.EndsWith("\n<color=#8F9AA3><size=80%>ID interno: Wood</size></color>", ItemDrop.ItemData.GetTooltip(wood, 1, true));
        }

        [Fact]
        public void LanguageSettingSwitchesTheLabelsAndTheTooltip()
        {
            Host.Set("Language", "English");

            Assert.Equal("InventarioAZ: A-Z, InventarioPilhas: Stacks, BauAZ: A-Z, BauPilhas: Stacks, FiltroCategoria: All, OrdemReceitas: Default", Host.Labels());
            Assert.Contains("Internal ID: Wood", Host.Give(Host.Player.GetInventory(), "Wood", 1).GetTooltip());
        }

        [Fact]
        public void QueryCombinesWithTheCategoryAndMayLeaveNothing()
        {
            for (int click = 0; click < 3; click++) Host.Click("FiltroCategoria");
            Host.Type("a");
            string tools = Host.Recipes();
            Host.Type("mart");
            string hammer = Host.Recipes();
            Host.Type("xyz");

            Assert.Equal("Martelo, Picareta", tools);
            Assert.Equal("Martelo", hammer);
            Assert.Equal(string.Empty, Host.Recipes());
            // An empty result leaves no rows under the list root, whose children a Transform
            // enumerates.
            Assert.Empty(Host.Gui.m_recipeListRoot);
        }

        [Fact]
        public void DescendingCategoryAndWeightOrders()
        {
            // The order cycle runs Padrão, A-Z, Z-A, category, weight; inside each category group
            // the names stay A-Z.
            Host.Click("OrdemReceitas");
            Host.Click("OrdemReceitas");
            string descending = Host.Recipes();
            Host.Click("OrdemReceitas");
            string category = Host.Recipes();
            Host.Click("OrdemReceitas");

            Assert.Equal("Túnica, Troféu, Resina, Picareta, Pedra, Pão, Moedas, Martelo, Madeira, Flecha, Elmo, Clava, Arco, Amoras", descending);
            Assert.Equal("Arco, Clava, Flecha, Elmo, Túnica, Martelo, Picareta, Amoras, Pão, Madeira, Pedra, Resina, Troféu, Moedas", category);
            Assert.Equal("Moedas, Amoras, Flecha, Resina, Pão, Arco, Elmo, Clava, Madeira, Martelo, Pedra, Troféu, Picareta, Túnica", Host.Recipes());
        }

        [Fact]
        public void SearchWaitsForTypingToPause()
        {
            // Setting the text directly fires onValueChanged, as typing does; the list is still
            // unfiltered after one frame and is filtered after a 0.2 s pause.
            Host.SearchField.text = "mad";
            Host.Frame();
            string whileTyping = Host.Recipes();
            Host.Pause(0.2f);

            Assert.Equal(GameOrder, whileTyping);
            Assert.Equal("Madeira", Host.Recipes());
        }

        [Fact]
        public void ClosingClearsTheSearchAndDefaultChoicesKeepTheGamesList()
        {
            Host.Type("mad");
            Host.Close();
            Host.Open(false);

            Assert.Equal(string.Empty, Host.SearchField.text);
            Assert.Equal(GameOrder, Host.Recipes());
        }

        [Fact]
        public void FailedBuildLeavesTheListAreaAsItWas()
        {
            InventoryGui other = new GameObject("OtherGui", typeof(RectTransform)).AddComponent<InventoryGui>();
            RectTransform listArea = (RectTransform)other.m_recipeListRoot.parent;
            // Moved under a parent without a RectTransform, the list area makes the build fail;
            // the test then checks that its offsetMax still reads -60 and that the failure is
            // logged.
            listArea.SetParent(new GameObject("PlainParent").transform, false);
            listArea.offsetMax = new Vector2(0f, -60f);
            Host.Frame();

            Assert.Equal(-60f, listArea.offsetMax.y);
            Assert.Contains("Os controles do crafting nao puderam ser criados", Log);
        }
    }
}
