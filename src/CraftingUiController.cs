/*
 * Adds a search box and two cycling buttons, one for the category filter and one for the sort
 * order, above the crafting recipe list of a game GUI object reached through reflection. The
 * chosen query, category and sort are held in static fields. Ensure builds the row once per GUI
 * instance: it pushes the tops of the list and scroll rects down and clones the stack-all button.
 * Dispose restores those offsets and destroys the row. Typing only records the query and a
 * deadline, after which Tick calls the GUI's own refresh method through RequestRefresh, while
 * button clicks refresh at once. ScheduleRecipeList marks a filter pass as pending, and
 * ApplyPendingRecipeList later runs RecipeListAdapter.Apply with the current settings.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace OrdemDoArtesao
{
    internal static class CraftingUiController
    {
        /// <summary>
        /// The row takes RowHeight off the top of the list area, and the list and scroll tops move
        /// down by RowHeight + RowGap, which is 35 units.
        /// </summary>
        private const float RowHeight = 30f;
        private const float RowGap = 5f;
        /// <summary>
        /// Unscaled seconds to wait after the last keystroke, so that a burst of typing leads to a
        /// single refresh.
        /// </summary>
        private const float QueryDebounceSeconds = 0.12f;
        /// <summary>
        /// Passed to the input field as its characterLimit.
        /// </summary>
        private const int MaxQueryLength = 60;

        /// <summary>
        /// The GUI instance the current controls belong to, compared by reference, and null while
        /// nothing is built.
        /// </summary>
        private static object _gui;
        private static GameObject _row;
        private static Component _input;
        /// <summary>
        /// These are the TMP text components inside the cloned buttons, typed as object because TMP
        /// is only reached through reflection.
        /// </summary>
        private static object _categoryLabel;
        private static object _sortLabel;
        private static RectTransform _listRect;
        private static RectTransform _scrollRect;
        /// <summary>
        /// The offsetMax values saved before shrinking, so that Dispose can put the rects back.
        /// </summary>
        private static Vector2 _originalListOffsetMax;
        private static Vector2 _originalScrollOffsetMax;
        /// <summary>
        /// Guards against re-entry: a refresh request made while one is running is dropped.
        /// </summary>
        private static bool _refreshing;
        /// <summary>
        /// Set on each keystroke, together with the deadline in _queryRefreshAt, and consumed by
        /// Tick.
        /// </summary>
        private static bool _queryRefreshPending;
        private static float _queryRefreshAt;
        /// <summary>
        /// The pending apply remembers the GUI it was scheduled for and only runs if that GUI is
        /// still current.
        /// </summary>
        private static bool _recipeApplyPending;
        private static object _recipeApplyGui;

        /// <summary>
        /// The refresh method is cached per GUI type, along with default arguments to call it with.
        /// </summary>
        private static Type _refreshGuiType;
        private static MethodInfo _refreshMethod;
        private static object[] _refreshArguments;
        /// <summary>
        /// Counts failed builds in a row; it is reset only on success, so after three failures
        /// Ensure stops trying for good.
        /// </summary>
        private static int _creationFailures;
        /// <summary>
        /// Dispose never resets the query, category or sort, so the settings carry over to the next
        /// GUI; only ClearSearch empties the query.
        /// </summary>
        private static string _query = string.Empty;
        private static CraftCategoryFilter _category = CraftCategoryFilter.All;
        private static CraftSortMode _sort = CraftSortMode.Default;
        /// <summary>
        /// False when no field exists; otherwise it reads the field's isFocused flag.
        /// </summary>
        internal static bool IsTyping => _input != null && ReflectionTools.GetBool(_input, "isFocused", false);

        internal static void Ensure(object gui)
        {
            if (gui == null || _creationFailures >= 3) return;
            // Unity's null check treats a destroyed row as null, so a row destroyed with its
            // parent leads to a rebuild even for the same GUI.
            if (_gui == gui && _row != null) return;
            // Tears down the previous GUI's row and restores its rects before building for the new
            // one.
            Dispose();
            _gui = gui;
            try
            {
                CreateControls(gui);
                RefreshLabels();
                _creationFailures = 0;
            }
            catch (Exception exception)
            {
                _creationFailures++;
                Plugin.Log?.LogWarning("Os controles do crafting nao puderam ser criados nesta versao: " + exception);
                // Removes a half-built row and restores any rects that were shifted before the
                // exception.
                Dispose();
            }
        }

        internal static void ScheduleRecipeList(object gui)
        {
            // Only records the request, and skips it when the GUI is not current or every setting
            // is at its default (Default sort, All category, blank query), so the game's own list
            // is left untouched.
            if (_gui != gui || (_sort == CraftSortMode.Default && _category == CraftCategoryFilter.All &&
                string.IsNullOrWhiteSpace(_query))) return;
            _recipeApplyGui = gui;
            _recipeApplyPending = true;
        }

        internal static void ApplyPendingRecipeList()
        {
            if (!_recipeApplyPending) return;
            object gui = _recipeApplyGui;
            // The flags are cleared before Apply runs, so an exception inside Apply leaves nothing
            // pending.
            _recipeApplyPending = false;
            _recipeApplyGui = null;
            if (_gui == gui) RecipeListAdapter.Apply(gui, _sort, _category, _query);
        }

        internal static void Tick()
        {
            // Waits until the debounce deadline has passed, a GUI exists and no refresh is
            // running.
            if (!_queryRefreshPending || _gui == null || _refreshing || Time.unscaledTime < _queryRefreshAt) return;
            RequestRefresh();
        }

        internal static void RefreshLabels()
        {
            SetText(_categoryLabel, CategoryLabel(_category));
            SetText(_sortLabel, SortLabel(_sort));
        }

        internal static void ClearSearch()
        {
            // Cancelled first so that a debounced refresh queued before the clear never fires.
            _queryRefreshPending = false;
            // Nothing to do when the query is already empty and there is no field to reset.
            if (string.IsNullOrEmpty(_query) && _input == null) return;
            _query = string.Empty;
            if (_input != null)
            {
                // Prefers SetTextWithoutNotify so that OnQueryChanged does not fire and re-arm a
                // refresh; the plain text setter is the fallback.
                MethodInfo updater = ReflectionTools.FindCompatibleMethod(_input.GetType(),
                    "SetTextWithoutNotify", new object[] { string.Empty });
                if (updater != null) updater.Invoke(_input, new object[] { string.Empty });
                else ReflectionTools.Set(_input, "text", string.Empty);
                // Drops focus, which turns IsTyping false.
                ReflectionTools.Invoke(_input, "DeactivateInputField");
            }
        }

        internal static void Dispose()
        {
            // Offsets are restored before the references are cleared, since afterwards they could
            // not be reached.
            if (_listRect != null) _listRect.offsetMax = _originalListOffsetMax;
            if (_scrollRect != null) _scrollRect.offsetMax = _originalScrollOffsetMax;
            // Unity's Destroy takes effect at the end of the frame; the references are cleared
            // immediately.
            if (_row != null) UnityEngine.Object.Destroy(_row);

            _gui = null;
            _row = null;
            _input = null;
            _categoryLabel = null;
            _sortLabel = null;
            _listRect = null;
            _scrollRect = null;
            _refreshing = false;
            _queryRefreshPending = false;
            _recipeApplyPending = false;
            _recipeApplyGui = null;
            // Clearing the cache makes ResolveRefreshMethod search again for the next GUI.
            _refreshGuiType = null;
            _refreshMethod = null;
            _refreshArguments = null;
        }

        private static void CreateControls(object gui)
        {
            // The hierarchy walked is recipe root, then its parent (the list rect), then that
            // parent's parent (the recipe panel); the row becomes a sibling of the list rect
            // inside the panel.
            RectTransform recipeRoot = ReflectionTools.AsRectTransform(ReflectionTools.Get(gui, "m_recipeListRoot"));
            RectTransform listRect = recipeRoot == null ? null : recipeRoot.parent as RectTransform;
            RectTransform recipePanel = listRect == null ? null : listRect.parent as RectTransform;
            if (listRect == null || recipePanel == null)
                throw new MissingMemberException("A area da lista de receitas nao foi encontrada.");
            _listRect = listRect;

            _originalListOffsetMax = _listRect.offsetMax;
            _row = new GameObject("OrdemDoArtesao.CraftingRow", typeof(RectTransform));
            RectTransform row = (RectTransform)_row.transform;
            row.SetParent(recipePanel, false);
            // The row shares the list's horizontal anchors and pins both vertical anchors at the
            // list's top anchor, making a fixed strip. For example, a list offsetMax.y of -10
            // gives a row from -40 to -10, and the list top moves to -45.
            row.anchorMin = new Vector2(_listRect.anchorMin.x, _listRect.anchorMax.y);
            row.anchorMax = _listRect.anchorMax;
            row.pivot = new Vector2(0.5f, 1f);
            row.offsetMin = new Vector2(_listRect.offsetMin.x, _listRect.offsetMax.y - RowHeight);
            row.offsetMax = _listRect.offsetMax;
            _listRect.offsetMax = new Vector2(_listRect.offsetMax.x,
                _listRect.offsetMax.y - RowHeight - RowGap);

            _scrollRect = ReflectionTools.AsRectTransform(ReflectionTools.Get(gui, "m_recipeListScroll"));
            // The scroll rect is only shifted when it sits directly in the same panel; otherwise
            // it is forgotten, so Dispose won't touch it.
            if (_scrollRect != null && _scrollRect.parent == recipePanel)
            {
                _originalScrollOffsetMax = _scrollRect.offsetMax;
                _scrollRect.offsetMax = new Vector2(_scrollRect.offsetMax.x,
                    _scrollRect.offsetMax.y - RowHeight - RowGap);
            }
            else _scrollRect = null;

            // Borrows the recipe name label's font so the search text matches it; when no font is
            // found, the TMP defaults are kept.
            object font = ReflectionTools.Get(ReflectionTools.Get(gui, "m_recipeName"), "font");
            _input = CreateSearchInput(row, font);
            // The search field takes the left 52% of the row, the category button 52–76% and the
            // sort button 76–100%.
            SetStretch((RectTransform)_input.transform, 0f, 0.52f, 0f, -4f);

            // The stack-all button serves as the template for both cloned buttons.
            GameObject stackAll = ReflectionTools.AsGameObject(ReflectionTools.Get(gui, "m_stackAllButton"));
            if (stackAll == null) throw new MissingMemberException("Botao-base do inventario nao encontrado.");
            _categoryLabel = CreateButton(stackAll, row, "FiltroCategoria", 0.52f, 0.76f,
                NextCategory, ModText.Get("Filtrar receitas por categoria", "Filter recipes by category"));
            _sortLabel = CreateButton(stackAll, row, "OrdemReceitas", 0.76f, 1f,
                NextSort, ModText.Get("Alternar a ordem da lista de receitas", "Change recipe list sorting"));
        }

        /// <summary>
        /// Builds a TMP_InputField hierarchy by reflection: a root with an Image background, a
        /// TextArea clipped by RectMask2D, and placeholder and text children, then adds the input
        /// component and wires it to them. It throws when the TMP types are missing, and Ensure
        /// catches this.
        /// </summary>
        private static Component CreateSearchInput(RectTransform row, object font)
        {
            Type inputType = ReflectionTools.FindType("TMPro.TMP_InputField");
            Type textType = ReflectionTools.FindType("TMPro.TextMeshProUGUI");
            if (inputType == null || textType == null)
                throw new TypeLoadException("TextMeshPro nao esta disponivel.");

            GameObject root = new GameObject("BuscaReceitas", typeof(RectTransform));
            RectTransform rootRect = (RectTransform)root.transform;
            rootRect.SetParent(row, false);
            Image background = root.AddComponent<Image>();
            // Searches every loaded sprite for one named text_field to reuse the game's field
            // look, and otherwise falls back to translucent black.
            Sprite textField = Resources.FindObjectsOfTypeAll<Sprite>()
                .FirstOrDefault(sprite => sprite != null && sprite.name == "text_field");
            if (textField != null)
            {
                background.sprite = textField;
                background.type = Image.Type.Sliced;
                background.color = Color.white;
            }
            else background.color = new Color(0f, 0f, 0f, 0.68f);

            GameObject areaObject = new GameObject("TextArea", typeof(RectTransform), typeof(RectMask2D));
            RectTransform area = areaObject.GetComponent<RectTransform>();
            area.SetParent(rootRect, false);
            area.anchorMin = Vector2.zero;
            area.anchorMax = Vector2.one;
            // Pads the text 8 units horizontally and 2 units vertically inside the background.
            area.offsetMin = new Vector2(8f, 2f);
            area.offsetMax = new Vector2(-8f, -2f);

            Component placeholder = CreateTmpText(area, textType, "Placeholder", font,
                ModText.Get("Buscar nome ou ID...", "Search name or ID..."),
                new Color(0.8529f, 0.7250f, 0.5331f, 0.5f), true);
            Component text = CreateTmpText(area, textType, "Text", font, string.Empty,
                new Color(0.8529f, 0.7250f, 0.5331f, 1f), false);

            // The input component is added only after its viewport and text children exist, so its
            // references can be assigned.
            Component input = root.AddComponent(inputType);
            ReflectionTools.Set(input, "textViewport", area);
            ReflectionTools.Set(input, "textComponent", text);
            ReflectionTools.Set(input, "placeholder", placeholder);
            ReflectionTools.Set(input, "characterLimit", MaxQueryLength);
            ReflectionTools.Set(input, "caretColor", new Color(1f, 0.631f, 0.235f, 1f));
            ReflectionTools.Set(input, "selectionColor", new Color(1f, 0.631f, 0.235f, 0.35f));
            ReflectionTools.Set(input, "targetGraphic", background);
            if (font != null) ReflectionTools.Set(input, "fontAsset", font);
            ReflectionTools.Set(input, "pointSize", 16f);
            ReflectionTools.SetEnumProperty(input, "lineType", "SingleLine");

            // The one-parameter AddListener is found by reflection and given a
            // UnityAction<string>; if it is missing, the build fails.
            object changed = ReflectionTools.Get(input, "onValueChanged");
            MethodInfo addListener = changed?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(method => method.Name == "AddListener" && method.GetParameters().Length == 1);
            if (addListener == null) throw new MissingMethodException("TMP_InputField.onValueChanged.AddListener");
            addListener.Invoke(changed, new object[] { new UnityAction<string>(OnQueryChanged) });
            return input;
        }

        /// <summary>
        /// Stretches a text child over its parent with zero offsets; raycastTarget is off so clicks
        /// reach the input field.
        /// </summary>
        private static Component CreateTmpText(RectTransform parent, Type textType, string name, object font,
            string value, Color color, bool italic)
        {
            GameObject holder = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)holder.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            Component text = holder.AddComponent(textType);
            ReflectionTools.Set(text, "text", value);
            ReflectionTools.Set(text, "fontSize", 16f);
            ReflectionTools.Set(text, "color", color);
            ReflectionTools.Set(text, "raycastTarget", false);
            ReflectionTools.Set(text, "enableWordWrapping", false);
            if (font != null) ReflectionTools.Set(text, "font", font);
            ReflectionTools.SetEnumProperty(text, "alignment", "Left");
            ReflectionTools.SetEnumProperty(text, "overflowMode", "Ellipsis");
            if (italic) ReflectionTools.SetEnumProperty(text, "fontStyle", "Italic");
            return text;
        }

        /// <summary>
        /// Clones the template under the row, strips its Localize components and gamepad hints, and
        /// replaces its click listeners with the given action. It returns the TMP text inside,
        /// which is used as the label.
        /// </summary>
        private static object CreateButton(GameObject source, RectTransform parent, string name,
            float minX, float maxX, UnityAction action, string tooltip)
        {
            GameObject button = UnityEngine.Object.Instantiate(source, parent);
            button.name = "OrdemDoArtesao." + name;
            button.SetActive(true);
            RemoveLocalization(button);
            HideGamepadHints(button);
            SetStretch(button.transform as RectTransform, minX, maxX, 2f, -2f);

            Button component = button.GetComponent<Button>();
            if (component == null) throw new MissingComponentException("Button");
            component.onClick.RemoveAllListeners();
            component.onClick.AddListener(action);
            component.interactable = true;
            SetTooltip(button, tooltip);
            return FindTmpText(button);
        }

        private static void NextCategory()
        {
            Array values = Enum.GetValues(typeof(CraftCategoryFilter));
            // The modulo wrap treats the enum as values 0 to Count-1; for example, with four
            // values, 3 wraps to 0.
            _category = (CraftCategoryFilter)(((int)_category + 1) % values.Length);
            RefreshLabels();
            RequestRefresh();
        }

        private static void NextSort()
        {
            Array values = Enum.GetValues(typeof(CraftSortMode));
            _sort = (CraftSortMode)(((int)_sort + 1) % values.Length);
            RefreshLabels();
            RequestRefresh();
        }

        /// <summary>
        /// Each keystroke stores the text and pushes the deadline forward; typing at 1.00 and again
        /// at 1.05 gives a refresh at 1.17.
        /// </summary>
        private static void OnQueryChanged(string value)
        {
            _query = value ?? string.Empty;
            _queryRefreshPending = true;
            _queryRefreshAt = Time.unscaledTime + QueryDebounceSeconds;
        }

        private static void RequestRefresh()
        {
            // Cleared even when the request is dropped, so Tick does not retry it.
            _queryRefreshPending = false;
            if (_gui == null || _refreshing) return;
            _refreshing = true;
            try
            {
                ResolveRefreshMethod();
                // When no refresh method was found, nothing is called.
                if (_refreshMethod != null) _refreshMethod.Invoke(_gui, _refreshArguments);
            }
            finally { _refreshing = false; }
        }

        private static void ResolveRefreshMethod()
        {
            Type guiType = _gui.GetType();
            // The lookup runs once per GUI type; a failed lookup is cached as well.
            if (_refreshGuiType == guiType) return;

            _refreshGuiType = guiType;
            // Takes the UpdateCraftingPanel overload whose parameters are all bool, choosing the
            // one with the most parameters; an overload with no parameters also qualifies.
            _refreshMethod = guiType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(method => method.Name == "UpdateCraftingPanel"
                    && method.GetParameters().All(parameter => parameter.ParameterType == typeof(bool)))
                .OrderByDescending(method => method.GetParameters().Length)
                .FirstOrDefault();
            if (_refreshMethod == null)
            {
                _refreshMethod = guiType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(method => method.Name == "UpdateRecipeList");
            }
            // The arguments are default values: false for bools and null for reference types.
            _refreshArguments = _refreshMethod == null ? null : _refreshMethod.GetParameters()
                .Select(parameter => parameter.ParameterType.IsValueType
                    ? Activator.CreateInstance(parameter.ParameterType) : null)
                .ToArray();
        }

        private static string CategoryLabel(CraftCategoryFilter category) => ModText.Category(category);
        private static string SortLabel(CraftSortMode mode) => ModText.Sort(mode);

        /// <summary>
        /// minX and maxX are fractions of the parent's width, and the height is the parent's full
        /// height; for example, (0, 0.52, 0, -4) spans 52% of the width minus 4 units.
        /// </summary>
        private static void SetStretch(RectTransform rect, float minX, float maxX, float left, float right)
        {
            rect.anchorMin = new Vector2(minX, 0f);
            rect.anchorMax = new Vector2(maxX, 1f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.offsetMin = new Vector2(left, 0f);
            rect.offsetMax = new Vector2(right, 0f);
            rect.localScale = Vector3.one;
        }

        internal static object FindTmpText(GameObject root)
        {
            Type textType = ReflectionTools.FindType("TMPro.TMP_Text");
            // Includes inactive children, and returns null when the TMP_Text type is not found.
            return textType == null ? null : root.GetComponentInChildren(textType, true);
        }

        internal static void SetText(object label, string value)
        {
            ReflectionTools.Set(label, "text", value);
            // Every label set here also gets font size 14.
            ReflectionTools.Set(label, "fontSize", 14f);
        }

        internal static void RemoveLocalization(GameObject root)
        {
            Type localizeType = ReflectionTools.FindType("Localize");
            if (localizeType == null) return;
            foreach (object localize in ReflectionTools.GetComponentsInChildren(root, localizeType))
                UnityEngine.Object.DestroyImmediate((UnityEngine.Object)localize);
        }

        internal static void HideGamepadHints(GameObject root)
        {
            // Checks only direct children, matching the name prefix case-insensitively.
            foreach (Transform child in root.transform)
            {
                if (child.name.StartsWith("gamepad_hint", StringComparison.OrdinalIgnoreCase))
                    child.gameObject.SetActive(false);
            }
        }

        internal static void SetTooltip(GameObject root, string value)
        {
            Type tooltipType = ReflectionTools.FindType("UITooltip");
            Component tooltip = tooltipType == null ? null : root.GetComponent(tooltipType);
            // Writes the tooltip's m_text only when the object has a UITooltip component.
            if (tooltip != null) ReflectionTools.Set(tooltip, "m_text", value);
        }
    }
}
