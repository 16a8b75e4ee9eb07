/*
 * Runs as a BepInEx plug-in that binds its settings and uses Harmony to add code after three game
 * methods, which it finds by name. Each frame it keeps the crafting controls and inventory buttons
 * built and reads the organize and lock keys. A refresh of the game's recipe list only schedules
 * the plug-in's list, and LateUpdate applies it. Hiding the inventory clears the search, and item
 * tooltips gain one line.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace OrdemDoArtesao
{
    [BepInPlugin(Guid, "Ordem do Artesao", "1.0.0")]
    internal sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as both the BepInEx plug-in ID and the Harmony ID, so UnpatchAll in OnDestroy
        /// removes only these patches.
        /// </summary>
        internal const string Guid = "ordemdoartesao";
        internal static Plugin Instance { get; private set; }
        internal static ManualLogSource Log { get; private set; }

        internal ConfigEntry<bool> Enabled;
        internal ConfigEntry<string> Language;
        internal ConfigEntry<bool> PreserveHotbar;
        internal ConfigEntry<bool> PreserveSpecialSlots;
        internal ConfigEntry<bool> PreserveEquipped;
        internal ConfigEntry<float> PlayerButtonsOffsetX;
        internal ConfigEntry<float> PlayerButtonsOffsetY;
        private Harmony _harmony;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            Enabled = Config.Bind("Geral", "Enabled", true, "Liga a organizacao do inventario e dos baus.");
            // The list limits the value to the two ModText names; any other value falls back to
            // the first, Portuguese.
            Language = Config.Bind("Geral", "Language", ModText.Portuguese, new ConfigDescription("Idioma dos textos / Language of the texts.",
                new AcceptableValueList<string>(ModText.Portuguese, ModText.English)));
            PreserveHotbar = Config.Bind("Inventario", "PreserveHotbar", true, "Mantem a primeira linha (atalhos) no lugar.");
            PreserveSpecialSlots = Config.Bind("Inventario", "PreserveSpecialSlots", true, "Mantem no lugar as linhas alem das quatro padrao.");
            PreserveEquipped = Config.Bind("Inventario", "PreserveEquipped", true, "Mantem no lugar os itens equipados.");
            PlayerButtonsOffsetX = Config.Bind("Interface", "PlayerButtonsOffsetX", 0f, "Deslocamento horizontal dos botoes do inventario.");
            PlayerButtonsOffsetY = Config.Bind("Interface", "PlayerButtonsOffsetY", 0f, "Deslocamento vertical dos botoes do inventario.");
            // The buttons are rebuilt in the new language on the next frame.
            Language.SettingChanged += (sender, args) =>
            {
                CraftingUiController.RefreshLabels();
                InventoryButtons.Dispose();
            };

            _harmony = new Harmony(Guid);
            // Types are looked up by name; ItemDrop+ItemData is the reflection name of the nested
            // ItemData class.
            Hook("InventoryGui", "UpdateRecipeList", typeof(void), nameof(AfterRecipeList));
            Hook("InventoryGui", "Hide", typeof(void), nameof(AfterHide));
            Hook("ItemDrop+ItemData", "GetTooltip", typeof(string), nameof(AfterTooltip));
            Log?.LogInfo("Ordem do Artesao carregado.");
        }

        private void Update()
        {
            object gui = InventoryActions.GetInventoryGuiInstance();
            // Without the game's inventory GUI, nothing is built, ticked or read.
            if (gui == null) return;
            // Ensure runs every frame, so controls that Dispose removed, as the Language handler
            // does, come back on the next frame.
            CraftingUiController.Ensure(gui);
            InventoryButtons.Ensure(gui);
            CraftingUiController.Tick();
            // Keys act only while the inventory shows and the search field is not being typed in,
            // so letters typed there neither organize nor lock.
            if (!InventoryActions.IsInventoryVisible() || CraftingUiController.IsTyping) return;
            // One key acts per frame: F6 wins over F7, and both win over Alt+L.
            if (Input.GetKeyDown(KeyCode.F6)) InventoryActions.OrganizePreferred(gui, OrganizeMode.Alphabetical);
            else if (Input.GetKeyDown(KeyCode.F7)) InventoryActions.OrganizePreferred(gui, OrganizeMode.Stacks);
            else if (Input.GetKeyDown(KeyCode.L) && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))) ToggleHoveredSlot(gui);
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update of the frame, so the list that AfterRecipeList
            // scheduled is applied after all of that frame's Update calls.
            CraftingUiController.ApplyPendingRecipeList();
        }

        private void OnDestroy()
        {
            // Null when Awake stopped before the Harmony instance existed.
            _harmony?.UnpatchAll(_harmony.Id);
            CraftingUiController.Dispose();
            InventoryButtons.Dispose();
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Locks or unlocks the player's slot under the pointer; off the grid, nothing happens.
        /// </summary>
        private static void ToggleHoveredSlot(object gui)
        {
            object slot = ReflectionTools.Get(ReflectionTools.Get(gui, "m_playerGrid"), "m_hoveredSlot");
            if (slot == null) return;
            GridPosition position = new GridPosition(ReflectionTools.GetInt(slot, "x", -1), ReflectionTools.GetInt(slot, "y", -1));
            // Toggle returns the new state, true for locked.
            bool locked = SlotLockRegistry.Toggle(position);
            Log?.LogInfo(string.Format("Slot ({0},{1}) {2}.", position.X, position.Y, locked ? "bloqueado" : "desbloqueado"));
        }

        /// <summary>
        /// Hooks, after each, every method of that name and return type declared on the game's type.
        /// </summary>
        private void Hook(string typeName, string methodName, Type returnType, string hookName)
        {
            Type type = ReflectionTools.FindType(typeName);
            // The hook must be a private static method of Plugin; nameof at each call keeps the
            // name checked.
            HarmonyMethod hook = new HarmonyMethod(typeof(Plugin).GetMethod(hookName, BindingFlags.Static | BindingFlags.NonPublic));
            // DeclaredOnly leaves out inherited methods; instance and static overloads get the
            // same postfix, which is why AfterTooltip accepts either form.
            MethodInfo[] targets = type == null ? new MethodInfo[0] : type.GetMethods(BindingFlags.Instance | BindingFlags.Static |
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(method => method.Name == methodName && method.ReturnType == returnType).ToArray();
            foreach (MethodInfo target in targets) _harmony.Patch(target, postfix: hook);
            // A missing type or method is only logged, so the plug-in still loads without that
            // hook.
            if (targets.Length == 0) Log?.LogWarning("Metodo do jogo nao encontrado: " + typeName + "." + methodName);
        }

        private static void AfterRecipeList(object __instance)
        {
            CraftingUiController.ScheduleRecipeList(__instance);
        }

        private static void AfterHide()
        {
            CraftingUiController.ClearSearch();
        }

        /// <summary>
        /// The item is the instance, or else the first argument that is the game's item data. An
        /// overload that calls another gets the line once.
        /// </summary>
        private static void AfterTooltip(object __instance, object[] __args, ref string __result)
        {
            // For the static overload __instance is null, so the item comes from the arguments.
            object item = ItemIdentity.IsItemData(__instance) ? __instance : __args.FirstOrDefault(ItemIdentity.IsItemData);
            string line = ItemIdentity.GetTooltipLine(item);
            // The parameterless GetTooltip calls the static one, so the outer postfix finds the
            // line that the inner postfix already added and stops; an empty line means there is
            // nothing to add.
            if (line.Length == 0 || (__result != null && __result.Contains(line))) return;
            // Trailing newlines are cut so that exactly one newline separates the old text from
            // the line; a null result gives just a newline and the line.
            __result = (__result ?? string.Empty).TrimEnd('\n') + "\n" + line;
        }
    }
}
