/*
 * Organizes either the local player's inventory or the open container, reaching the game's GUI and
 * player objects through reflection. OrganizePreferred chooses the container when the GUI holds
 * one and the player's inventory otherwise. Both paths must pass CanRun. Run then clears any
 * dragged item before passing the inventory to InventoryOrganizer.Organize and logging its
 * summary. The container path also requires IsOwner to return true. The drag-clearing method is
 * looked up per GUI type and kept in two static fields.
 */
using System;
using System.Linq;
using System.Reflection;

namespace OrdemDoArtesao
{
    internal static class InventoryActions
    {
        /// <summary>
        /// Cache key for _setupDragItem: the GUI type whose methods were last searched. A GUI of
        /// any other type triggers a fresh lookup.
        /// </summary>
        private static Type _dragGuiType;
        /// <summary>
        /// Instance SetupDragItem overload with exactly three parameters found on _dragGuiType, or
        /// null when that type has none, in which case clearing is skipped.
        /// </summary>
        private static MethodInfo _setupDragItem;
        internal static object GetInventoryGuiInstance()
        {
            Type guiType = ReflectionTools.FindType("InventoryGui");
            return ReflectionTools.GetStatic(guiType, "instance");
        }

        internal static bool IsInventoryVisible()
        {
            Type guiType = ReflectionTools.FindType("InventoryGui");
            if (guiType == null) return false;
            // A static parameterless IsVisible is preferred. Only a bool result is trusted; any
            // other result falls through to the instance check below.
            MethodInfo visibleMethod = ReflectionTools.FindStaticMethod(guiType, "IsVisible", 0);
            if (visibleMethod != null)
            {
                object value = visibleMethod.Invoke(null, null);
                if (value is bool) return (bool)value;
            }
            // Fallback: the GUI counts as visible whenever its static instance exists.
            return GetInventoryGuiInstance() != null;
        }

        internal static void OrganizePreferred(object gui, OrganizeMode mode)
        {
            // The container always wins when one is open, so the player's own inventory is left
            // untouched while a chest is shown.
            if (GetCurrentContainer(gui) != null) OrganizeContainer(gui, mode);
            else OrganizePlayer(gui, mode);
        }

        internal static void OrganizePlayer(object gui, OrganizeMode mode)
        {
            object player;
            if (!CanRun(out player)) return;
            object inventory = ReflectionTools.Invoke(player, "GetInventory");
            // Passing true marks this as the player inventory, which enables hotbar, special-row,
            // slot-lock and equipped-item preservation inside Organize.
            Run(gui, inventory, true, mode, "inventario");
        }

        internal static void OrganizeContainer(object gui, OrganizeMode mode)
        {
            object player;
            if (!CanRun(out player)) return;
            object container = GetCurrentContainer(gui);
            if (container == null)
            {
                Plugin.Log?.LogInfo("Nenhum bau esta aberto para organizar.");
                return;
            }
            object owner = ReflectionTools.Invoke(container, "IsOwner");
            // Any result other than a boxed true, including null, counts as not owning the
            // container, and the run stops before anything is read or changed.
            if (!(owner is bool && (bool)owner))
            {
                Plugin.Log?.LogInfo("O cliente ainda nao recebeu a posse temporaria deste bau; organizacao ignorada com seguranca.");
                return;
            }
            object inventory = ReflectionTools.Invoke(container, "GetInventory");
            // Passing false means no slots are reserved and no items are preserved beyond those
            // outside the grid.
            Run(gui, inventory, false, mode, "bau");
        }

        internal static object GetCurrentContainer(object gui)
        {
            return ReflectionTools.Get(gui, "m_currentContainer");
        }

        private static bool CanRun(out object player)
        {
            player = ReflectionTools.GetStatic(ReflectionTools.FindType("Player"), "m_localPlayer");
            // A missing plugin or no local player stops the run silently, without logging.
            if (Plugin.Instance == null || player == null) return false;
            if (!Plugin.Instance.Enabled.Value)
            {
                Plugin.Log?.LogInfo("A organizacao esta desligada nas configuracoes (Enabled).");
                return false;
            }
            object teleporting = ReflectionTools.Invoke(player, "IsTeleporting");
            // A non-bool result from IsTeleporting counts as not teleporting, so the run goes
            // ahead.
            if (!(teleporting is bool && (bool)teleporting)) return true;
            Plugin.Log?.LogInfo("O jogador esta se teleportando; organizacao ignorada.");
            return false;
        }

        private static void Run(object gui, object inventory, bool playerInventory, OrganizeMode mode, string target)
        {
            try
            {
                // The dragged item is dropped from the cursor before any item is moved, merged or
                // removed.
                ClearDraggedItem(gui);
                string summary;
                // A false result is a refusal, such as too few free slots, and summary gives the
                // reason. Exceptions thrown after Organize's snapshot have already been rolled
                // back by the time they reach the catch below.
                if (InventoryOrganizer.Organize(inventory, playerInventory, mode, out summary))
                    Plugin.Log?.LogInfo("Organizacao do " + target + ": " + summary + ".");
                else Plugin.Log?.LogWarning("O " + target + " nao foi alterado: " + summary + ".");
            }
            catch (Exception exception)
            {
                // Exceptions are logged and swallowed here, so a failed organize never propagates
                // to the caller.
                Plugin.Log?.LogError(string.Format("Organizacao do {0} falhou; o estado anterior foi restaurado. {1}", target, exception));
            }
        }

        /// <summary>
        /// Shared argument array for SetupDragItem, holding two nulls and 1. It is reused on every
        /// call.
        /// </summary>
        private static readonly object[] ClearDragArguments = new object[] { null, null, 1 };
        private static void ClearDraggedItem(object gui)
        {
            // Nothing is done when there is no GUI or when m_dragItem is null.
            if (gui == null || ReflectionTools.Get(gui, "m_dragItem") == null) return;
            Type type = gui.GetType();
            if (!ReferenceEquals(_dragGuiType, type))
            {
                _dragGuiType = type;
                _setupDragItem = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(method => method.Name == "SetupDragItem" && method.GetParameters().Length == 3);
            }
            if (_setupDragItem != null) _setupDragItem.Invoke(gui, ClearDragArguments);
        }
    }
}
