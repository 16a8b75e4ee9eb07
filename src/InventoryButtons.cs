/*
 * Adds four cloned buttons to an inventory GUI reached through reflection. The A-Z and Stacks
 * buttons for the open container sit to the right of the stack-all button; the A-Z and Stacks
 * buttons for the player sit above the top-right corner of the player grid. Ensure rebuilds all
 * four whenever the GUI instance changes or any button was destroyed. Each click passes the
 * current _gui and an OrganizeMode to InventoryActions. A failed build is logged and torn down,
 * and after three failures in a row Ensure stops trying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace OrdemDoArtesao
{
    internal static class InventoryButtons
    {
        /// <summary>
        /// Sizes are in parent units; PlaceBeside uses the template's height instead of
        /// ButtonHeight when it is over 8.
        /// </summary>
        private const float ButtonWidth = 64f;
        private const float ButtonHeight = 28f;
        private const float Gap = 4f;
        /// <summary>
        /// Holds, in order, the container A-Z, container Stacks, player A-Z and player Stacks
        /// buttons; Ensure expects exactly four live entries.
        /// </summary>
        private static readonly List<GameObject> Buttons = new List<GameObject>();
        private static object _gui;
        private static int _creationFailures;

        internal static void Ensure(object gui)
        {
            if (gui == null || _creationFailures >= 3) return;
            // Unity's null check counts destroyed buttons as null, which triggers a full rebuild.
            if (gui == _gui && Buttons.Count == 4 && Buttons.TrueForAll(button => button != null)) return;
            Dispose();
            _gui = gui;

            try
            {
                GameObject stackAll = ReflectionTools.AsGameObject(ReflectionTools.Get(gui, "m_stackAllButton"));
                RectTransform stackRect = stackAll == null ? null : stackAll.transform as RectTransform;
                RectTransform playerGrid = ReflectionTools.AsRectTransform(ReflectionTools.Get(gui, "m_playerGrid"));
                if (stackAll == null || stackRect == null || playerGrid == null || playerGrid.parent == null)
                    throw new MissingMemberException("Botoes-base ou grade do jogador nao encontrados.");

                // The click handlers read the _gui field at click time rather than capturing the
                // gui parameter.
                GameObject storageAz = CloneButton(stackAll, stackRect.parent as RectTransform, "BauAZ", "A-Z",
                    () => InventoryActions.OrganizeContainer(_gui, OrganizeMode.Alphabetical),
                    ModText.Get("Organizar este baú em ordem alfabética", "Sort this chest alphabetically"));
                Buttons.Add(storageAz);
                GameObject storageStacks = CloneButton(stackAll, stackRect.parent as RectTransform, "BauPilhas", ModText.Get("Pilhas", "Stacks"),
                    () => InventoryActions.OrganizeContainer(_gui, OrganizeMode.Stacks),
                    ModText.Get("Juntar pilhas compatíveis e organizar este baú", "Merge compatible stacks and organize this chest"));
                Buttons.Add(storageStacks);
                PlaceBeside(stackRect, (RectTransform)storageAz.transform, 0);
                PlaceBeside(stackRect, (RectTransform)storageStacks.transform, 1);

                RectTransform playerParent = playerGrid.parent as RectTransform;
                GameObject playerAz = CloneButton(stackAll, playerParent, "InventarioAZ", "A-Z",
                    () => InventoryActions.OrganizePlayer(_gui, OrganizeMode.Alphabetical),
                    ModText.Get("Organizar o inventário (preserva atalhos, equipados e slots bloqueados). Alt+L sobre um slot: bloquear/desbloquear", "Organize inventory (preserves hotbar, equipped items and locked slots). Hover a slot and press Alt+L to lock/unlock"));
                GameObject playerStacks = CloneButton(stackAll, playerParent, "InventarioPilhas", ModText.Get("Pilhas", "Stacks"),
                    () => InventoryActions.OrganizePlayer(_gui, OrganizeMode.Stacks),
                    ModText.Get("Juntar pilhas e organizar (preserva atalhos, equipados e slots bloqueados). Alt+L: bloquear/desbloquear", "Merge stacks and organize (preserves hotbar, equipped items and locked slots). Alt+L: lock/unlock"));
                Buttons.Add(playerAz);
                Buttons.Add(playerStacks);
                // Index 0 is rightmost, so Stacks sits at the grid's right edge with A-Z to its
                // left.
                PlaceAboveGrid(playerGrid, (RectTransform)playerAz.transform, 1);
                PlaceAboveGrid(playerGrid, (RectTransform)playerStacks.transform, 0);
                // The failure counter is reset only here, after all four buttons are placed.
                _creationFailures = 0;
            }
            catch (Exception exception)
            {
                _creationFailures++;
                Plugin.Log?.LogWarning("Os botoes de organizacao nao puderam ser criados; F6/F7 continuam disponiveis. " + exception);
                Dispose();
            }
        }

        internal static void Dispose()
        {
            foreach (GameObject button in Buttons)
                if (button != null) UnityEngine.Object.Destroy(button);
            Buttons.Clear();
            _gui = null;
        }

        private static GameObject CloneButton(GameObject source, RectTransform parent, string name, string label,
            UnityAction action, string tooltip)
        {
            if (parent == null) throw new MissingComponentException("RectTransform pai");
            GameObject button = UnityEngine.Object.Instantiate(source, parent);
            button.name = "OrdemDoArtesao." + name;
            button.SetActive(true);
            // As last sibling, the button is drawn after, and so on top of, its siblings.
            button.transform.SetAsLastSibling();
            CraftingUiController.RemoveLocalization(button);
            CraftingUiController.HideGamepadHints(button);
            CraftingUiController.SetTooltip(button, tooltip);
            Button component = button.GetComponent<Button>();
            if (component == null) throw new MissingComponentException("Button");
            component.onClick.RemoveAllListeners();
            component.onClick.AddListener(action);
            component.interactable = true;
            // The label is set after the Localize components are removed from the clone.
            CraftingUiController.SetText(CraftingUiController.FindTmpText(button), label);
            return button;
        }

        /// <summary>
        /// Works out the template's right edge from its position and pivot. For example, x = 100,
        /// pivot 0.5 and width 80 give 140, so index 0 starts at 144 and index 1 at 212, each using
        /// a left pivot.
        /// </summary>
        private static void PlaceBeside(RectTransform source, RectTransform button, int index)
        {
            float sourceHeight = source.rect.height > 8f ? source.rect.height : ButtonHeight;
            button.anchorMin = source.anchorMin;
            button.anchorMax = source.anchorMax;
            button.pivot = new Vector2(0f, source.pivot.y);
            button.sizeDelta = new Vector2(ButtonWidth, sourceHeight);
            float rightEdge = source.anchoredPosition.x + (1f - source.pivot.x) * source.rect.width;
            button.anchoredPosition = new Vector2(rightEdge + Gap + index * (ButtonWidth + Gap),
                source.anchoredPosition.y);
            button.localScale = Vector3.one;
        }

        /// <summary>
        /// Converts the grid's top-right world corner (corners[2]) into the parent's local space.
        /// Because the anchors sit at the parent's bottom-left, rect.xMin and yMin are subtracted.
        /// The bottom-right pivot puts each button's corner at the grid's top-right, shifted left
        /// 68 units per index and then by the configured offsets.
        /// </summary>
        private static void PlaceAboveGrid(RectTransform grid, RectTransform button, int indexFromRight)
        {
            RectTransform parent = grid.parent as RectTransform;
            Vector3[] corners = new Vector3[4];
            grid.GetWorldCorners(corners);
            Vector3 localTopRight = parent.InverseTransformPoint(corners[2]);
            button.anchorMin = Vector2.zero;
            button.anchorMax = Vector2.zero;
            button.pivot = new Vector2(1f, 0f);
            button.sizeDelta = new Vector2(ButtonWidth, ButtonHeight);
            button.anchoredPosition = new Vector2(localTopRight.x - parent.rect.xMin - indexFromRight * (ButtonWidth + Gap) + Plugin.Instance.PlayerButtonsOffsetX.Value,
                localTopRight.y - parent.rect.yMin + Plugin.Instance.PlayerButtonsOffsetY.Value);
            button.localScale = Vector3.one;
        }
    }
}
