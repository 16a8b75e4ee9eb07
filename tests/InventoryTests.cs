/*
 * Drives the inventory sorter through the test host: each test places items with Give(inventory,
 * name, stack, x, y), opens the player or chest view, then clicks a named button or presses a key
 * and compares the grid text "(x,y) Name xN" or the log. Player sorts leave row 0 alone by default
 * and fill from (0,1); chest sorts fill from (0,0).
 */
using System.Linq;
using OrdemDoArtesao.Example;
using Xunit;

namespace OrdemDoArtesao.Tests
{
    public class InventoryTests : HostTest
    {
        [Fact]
        public void PlayerButtonSortsAtoZBelowTheHotbarAndDropsTheDraggedItem()
        {
            Host.Give(PlayerInventory, "Stone", 5, 3, 0);
            Host.Give(PlayerInventory, "Wood", 30, 5, 2);
            // Bread is kept so it can be set up as the item being dragged before the click.
            ItemDrop.ItemData bread = Host.Give(PlayerInventory, "Bread", 3, 0, 3);
            Host.Give(PlayerInventory, "Club", 1, 7, 1);
            Host.Open(false);
            Host.Gui.SetupDragItem(bread, PlayerInventory, 1);

            Host.Click("InventarioAZ");

            // Stone at (3,0) is in the hotbar row and keeps its slot; the other three fill row 1
            // from the left, and the dragged Bread is placed among them rather than left loose.
            Assert.Equal("(3,0) Stone x5, (0,1) Club x1, (1,1) Wood x30, (2,1) Bread x3", PlayerGrid);
            Assert.Null(Host.Gui.m_dragItem);
        }

        [Fact]
        public void F7MergesThePlayersStacksAndOrdersThemByCategory()
        {
            Host.Give(PlayerInventory, "Wood", 40, 0, 2);
            Host.Give(PlayerInventory, "Wood", 30, 3, 3);
            Host.Give(PlayerInventory, "Wood", 5, 1, 1);
            Host.Give(PlayerInventory, "Club", 1, 5, 2);
            Host.Give(PlayerInventory, "Bread", 3, 6, 1);
            Host.Open(false);

            Host.Press("F7");

            // With Wood capped at 50 per stack, 40+30+5 = 75 Wood becomes 50 + 25. Three Wood
            // stacks become two, so the log counts 4 items placed and 1 stack emptied.
            Assert.Equal("(0,1) Club x1, (1,1) Bread x3, (2,1) Wood x50, (3,1) Wood x25", PlayerGrid);
            Assert.Contains("4 itens organizados; 1 pilhas esvaziadas", Log);
        }

        [Fact]
        public void F6WithAChestOpenSortsTheChestAtoZ()
        {
            Host.Give(ChestInventory, "Stone", 20, 4, 3);
            Host.Give(ChestInventory, "Arrow", 10, 1, 0);
            Host.Give(ChestInventory, "Wood", 5, 0, 2);
            Host.Give(PlayerInventory, "Wood", 5, 7, 3);
            Host.Open(true);

            Host.Press("F6");

            // The chest has no preserved row, so its items start at (0,0); the player's Wood is
            // not moved.
            Assert.Equal("(0,0) Arrow x10, (1,0) Wood x5, (2,0) Stone x20", ChestGrid);
            Assert.Equal("(7,3) Wood x5", PlayerGrid);
        }

        [Fact]
        public void ChestStacksButtonMergesAndSortsTheChest()
        {
            Host.Give(ChestInventory, "Stone", 30, 3, 2);
            Host.Give(ChestInventory, "Stone", 30, 0, 0);
            Host.Give(ChestInventory, "Arrow", 10, 5, 1);
            Host.Open(true);

            Host.Click("BauPilhas");

            // 30+30 = 60 Stone merges to 50 + 10.
            Assert.Equal("(0,0) Arrow x10, (1,0) Stone x50, (2,0) Stone x10", ChestGrid);
        }

        [Fact]
        public void AltLLocksTheHoveredSlotAgainstSortingAndUnlocksIt()
        {
            Host.Give(PlayerInventory, "Wood", 10, 0, 1);
            Host.Give(PlayerInventory, "Club", 1, 4, 3);
            Host.Give(PlayerInventory, "Bread", 2, 6, 2);
            Host.Open(false);
            // Alt+L acts on the hovered slot, so hovering (0,1) picks Wood's slot.
            Host.Hover(0, 1);

            Host.Press("Alt+L");
            Host.Press("F6");
            string locked = PlayerGrid;
            Host.Press("Alt+L");
            Host.Press("F6");

            // While locked, Wood stays at (0,1) and the others are placed in the next free cells.
            Assert.Equal("(0,1) Wood x10, (1,1) Club x1, (2,1) Bread x2", locked);
            Assert.Contains("Slot (0,1) bloqueado.", Log);
            Assert.Contains("Slot (0,1) desbloqueado.", Log);
            Assert.Equal("(0,1) Club x1, (1,1) Wood x10, (2,1) Bread x2", PlayerGrid);
        }

        [Fact]
        public void KeysDoNothingWhileTheInventoryIsClosedOrTheSearchHasFocus()
        {
            Host.Give(PlayerInventory, "Wood", 10, 7, 3);
            // Ignored: the inventory is not open yet.
            Host.Press("F6");
            Host.Open(false);
            Host.SearchField.ActivateInputField();
            // Ignored: the search field has input focus.
            Host.Press("F6");
            Host.SearchField.DeactivateInputField();
            string untouched = PlayerGrid;
            Host.Press("F6");

            Assert.Equal("(7,3) Wood x10", untouched);
            Assert.Equal("(0,1) Wood x10", PlayerGrid);
        }

        [Fact]
        public void StacksMergeOnlyWhenQualityCrafterAndCustomDataMatch()
        {
            Host.Give(PlayerInventory, "Wood", 10, 0, 1);
            Host.Give(PlayerInventory, "Wood", 10, 1, 3);
            Host.Give(PlayerInventory, "Wood", 10, 2, 2).m_quality = 2;
            Host.Give(PlayerInventory, "Wood", 10, 3, 2).m_crafterName = "Ana";
            Host.Give(PlayerInventory, "Wood", 10, 4, 2).m_customData["marca"] = "1";
            Host.Open(false);

            Host.Press("F7");

            // Only the two plain stacks at (0,1) and (1,3) merge into 20; the quality, crafter and
            // custom-data stacks each stay at 10.
            Assert.Equal("(0,1) Wood x10, (1,1) Wood x20, (2,1) Wood x10, (3,1) Wood x10", PlayerGrid);
            // The quality 2 stack is placed first.
            Assert.Equal(2, Host.ItemAt(PlayerInventory, 0, 1).m_quality);
        }

        [Fact]
        public void AtoZRanksVariantBeforeStackAndStacksRanksStackBeforeVariant()
        {
            Host.Give(PlayerInventory, "Wood", 10, 0, 2);
            // The three stacks differ in variant or quality, so F7 cannot merge them and only
            // their order is tested.
            Host.Give(PlayerInventory, "Wood", 30, 1, 2).m_variant = 1;
            Host.Give(PlayerInventory, "Wood", 5, 2, 2).m_quality = 3;
            Host.Open(false);

            Host.Press("F6");
            string alphabetical = string.Join(" ", PlayerInventory.m_inventory.OrderBy(item => item.m_gridPos.x).Select(item => item.m_stack));
            Host.Press("F7");
            string stacks = string.Join(" ", PlayerInventory.m_inventory.OrderBy(item => item.m_gridPos.x).Select(item => item.m_stack));

            // Ordering by x in row 1: the quality 3 stack comes first, then variant 0 (10) before
            // variant 1 (30).
            Assert.Equal("5 10 30", alphabetical);
            // Stack mode puts the larger stack first after quality: 30 before 10.
            Assert.Equal("5 30 10", stacks);
        }

        [Fact]
        public void HotbarSpecialRowsAndEquippedItemsStayUntilTheirSettingIsOff()
        {
            // This host has a row 4, where Coins is placed as a special-slot item.
            Host = new Host(5);
            Host.Give(PlayerInventory, "Stone", 5, 3, 0);
            Host.Give(PlayerInventory, "Coins", 9, 2, 4);
            Host.Give(PlayerInventory, "Club", 1, 6, 3).m_equipped = true;
            Host.Give(PlayerInventory, "Wood", 10, 7, 3);
            Host.Give(PlayerInventory, "Bread", 2, 5, 2);
            Host.Open(false);

            Host.Press("F6");
            string kept = PlayerGrid;
            foreach (string setting in new[] { "PreserveHotbar", "PreserveSpecialSlots", "PreserveEquipped" }) Host.Set(setting, "false");
            Host.Press("F6");

            // Hotbar Stone, equipped Club and row-4 Coins stay; only Wood and Bread move.
            Assert.Equal("(3,0) Stone x5, (0,1) Wood x10, (1,1) Bread x2, (6,3) Club x1, (2,4) Coins x9", kept);
            // With all three settings off, nothing is held back and all five items fill from
            // (0,0).
            Assert.Equal("(0,0) Club x1, (1,0) Wood x10, (2,0) Coins x9, (3,0) Bread x2, (4,0) Stone x5", PlayerGrid);
        }

        [Fact]
        public void RefusalsLeaveTheGridsAsTheyWereAndLogWhy()
        {
            Host.Give(PlayerInventory, "Wood", 10, 5, 3);
            Host.Give(PlayerInventory, "Club", 1, 2, 2);
            Host.Give(ChestInventory, "Stone", 10, 5, 3);
            Host.Give(ChestInventory, "Arrow", 10, 2, 2);
            string player = PlayerGrid;
            string chest = ChestGrid;

            Host.Open(false);
            // Chest button with only the player view open.
            Host.Click("BauAZ");
            // The second argument opens the chest without the temporary ownership the log names.
            Host.Open(true, false);
            Host.Press("F6");
            Host.Open(false);
            Host.Player.m_teleporting = true;
            Host.Press("F6");
            Host.Player.m_teleporting = false;
            Host.Set("Enabled", "false");
            Host.Press("F7");
            Host.Set("Enabled", "true");
            Assert.Equal(player, PlayerGrid);
            // Cells 8 to 31 are rows 1 to 3 of an 8-wide grid; every empty one gets a Resin, so
            // the sortable area is full.
            for (int cell = 8; cell < 32; cell++)
                if (Host.ItemAt(PlayerInventory, cell % 8, cell / 8) == null) Host.Give(PlayerInventory, "Resin", 1, cell % 8, cell / 8);
            // An extra Resin from a separate inventory, also at (0,1), makes 25 items for 24 free
            // positions, so F6 must refuse.
            PlayerInventory.m_inventory.Add(Host.Give(new Inventory(8, 4), "Resin", 1, 0, 1));
            string crowded = PlayerGrid;
            Host.Press("F6");

            Assert.Equal(crowded, PlayerGrid);
            Assert.Equal(chest, ChestGrid);
            Assert.Contains("Nenhum bau esta aberto para organizar.", Log);
            Assert.Contains("ainda nao recebeu a posse temporaria", Log);
            Assert.Contains("O jogador esta se teleportando", Log);
            Assert.Contains("A organizacao esta desligada", Log);
            Assert.Contains("nao ha posicoes livres suficientes", Log);
        }

        [Fact]
        public void AFailureMidwayRestoresEveryItem()
        {
            Host.Give(PlayerInventory, "Wood", 40, 0, 2);
            Host.Give(PlayerInventory, "Wood", 30, 3, 3);
            Host.Give(PlayerInventory, "Wood", 5, 1, 1);
            string before = PlayerGrid;
            Host.Open(false);
            // Swapping the localization instance makes the F7 run fail partway, as the log below
            // shows; the grid must still match its earlier text.
            Localization.instance = new Localization(null);

            Host.Press("F7");

            Assert.Equal(before, PlayerGrid);
            Assert.Contains("Organizacao do inventario falhou; o estado anterior foi restaurado.", Log);
        }
    }
}
