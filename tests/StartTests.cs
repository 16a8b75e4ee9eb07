/*
 * Checks that a loaded plugin logs its start, labels its six buttons and builds one crafting row
 * that becomes the search field's parent.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace OrdemDoArtesao.Tests
{
    public class StartTests : HostTest
    {
        [Fact]
        public void LoadedPluginBuildsTheCraftingRowAndTheFourSortButtons()
        {
            Host.Open(false);

            Assert.Contains("Ordem do Artesao carregado.", Log);
            Assert.Equal("InventarioAZ: A-Z, InventarioPilhas: Pilhas, BauAZ: A-Z, BauPilhas: Pilhas, FiltroCategoria: Todos, OrdemReceitas: Padrão", Host.Labels());
            // Single fails if the row is missing or was built twice.
            Transform row = Host.Gui.m_recipeListRoot.parent.parent.Cast<Transform>().Single(child => child.name == "OrdemDoArtesao.CraftingRow");
            Assert.Same(row, Host.SearchField.transform.parent);
        }
    }
}
