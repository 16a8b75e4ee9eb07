/*
 * Rearranges an inventory's items into sorted grid slots, optionally merging compatible stacks
 * first, all through reflection on item and inventory objects. Organize gathers the non-null items
 * and builds a set of reserved slot keys from the hotbar row, special rows, locked slots and items
 * that must stay. It then lists the free positions and assigns the sorted movable items to them in
 * order. Every item's stack and position are snapshotted before changes; any exception restores
 * them, notifies the inventory and rethrows. Reflection lookups for the grid-position field and
 * the change notifier are cached per type under one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace OrdemDoArtesao
{
    internal static class InventoryOrganizer
    {
        /// <summary>
        /// One lock guards both PositionAccessors and ChangeNotifiers.
        /// </summary>
        private static readonly object CacheLock = new object();
        private static readonly Dictionary<Type, PositionAccessor> PositionAccessors = new Dictionary<Type, PositionAccessor>();
        private static readonly Dictionary<Type, ChangeNotifier> ChangeNotifiers = new Dictionary<Type, ChangeNotifier>();
        /// <summary>
        /// Culture-aware and case-insensitive, so the A-Z order depends on the current culture.
        /// </summary>
        internal static readonly StringComparer DisplayNameComparer = StringComparer.CurrentCultureIgnoreCase;
        /// <summary>
        /// Internal IDs compare ordinally ignoring case, giving the same order under every culture.
        /// </summary>
        private static readonly StringComparer InternalIdComparer = StringComparer.OrdinalIgnoreCase;
        /// <summary>
        /// Sort keys are read once per item before sorting, so comparisons do no reflection.
        /// OriginalIndex is the item's index in movable and serves as the final tie-breaker, which
        /// keeps the resulting order deterministic.
        /// </summary>
        private sealed class SortEntry
        {
            internal object Item;
            internal int OriginalIndex;
            internal ItemCategory Category;
            internal string DisplayName;
            internal string InternalId;
            internal int Quality;
            internal int Variant;
            internal int Stack;
        }
        /// <summary>
        /// Working stack count during a merge. OriginalStack lets only changed items be written
        /// back.
        /// </summary>
        private sealed class StackState
        {
            internal object Item;
            internal int OriginalStack;
            internal int Stack;
            internal int MaxStack;
        }

        /// <summary>
        /// Stack and raw m_gridPos value captured before any change, for Restore.
        /// </summary>
        private sealed class ItemSnapshot
        {
            internal object Item;
            internal int Stack;
            internal object Position;
        }
        /// <summary>
        /// The m_gridPos field and, when its type has one, a constructor taking two ints.
        /// </summary>
        private sealed class PositionAccessor
        {
            internal FieldInfo Field;
            internal ConstructorInfo Constructor;
        }
        /// <summary>
        /// The chosen Changed method with prebuilt all-false arguments. A null Method means the
        /// m_onChanged delegate is used instead.
        /// </summary>
        private sealed class ChangeNotifier
        {
            internal MethodInfo Method;
            internal object[] Arguments;
        }

        internal static bool Organize(object inventory, bool playerInventory, OrganizeMode mode, out string summary)
        {
            summary = string.Empty;
            // Refusals return false with a reason. An empty inventory returns true and changes
            // nothing.
            if (inventory == null) { summary = "inventario ausente"; return false; }
            IList rawItems = ReflectionTools.AsList(ReflectionTools.Get(inventory, "m_inventory"));
            if (rawItems == null) { summary = "lista de itens nao encontrada"; return false; }

            List<object> all = new List<object>(rawItems.Count);
            // Null slots are skipped, so all, the snapshot and any restore contain only real
            // items.
            for (int i = 0; i < rawItems.Count; i++) if (rawItems[i] != null) all.Add(rawItems[i]);
            if (all.Count == 0) { summary = "inventario vazio"; return true; }

            // Widths and heights of 8 and 4 are used when GetWidth or GetHeight throw or return a
            // non-int.
            int width = ReadDimension(inventory, "GetWidth", 8);
            int height = ReadDimension(inventory, "GetHeight", 4);
            if (width <= 0 || height <= 0) { summary = "dimensoes invalidas"; return false; }

            HashSet<int> reserved = new HashSet<int>();
            List<object> movable = new List<object>(all.Count);
            Plugin plugin = Plugin.Instance;
            // Reserves keys 0 through width-1, which is row 0 under the y*width+x numbering used
            // below.
            if (playerInventory && plugin != null && plugin.PreserveHotbar.Value)
                for (int x = 0; x < width; x++) reserved.Add(x);
            // Rows from GetSortableRows(height) to the last row are reserved. For example, width
            // 8, height 5 and a sortable-row count of 4 reserve keys 32 to 39.
            if (playerInventory && plugin != null && plugin.PreserveSpecialSlots.Value)
                for (int y = SpecialSlotCompatibility.GetSortableRows(height); y < height; y++)
                    for (int x = 0; x < width; x++) reserved.Add(y * width + x);
            if (playerInventory) SlotLockRegistry.ReserveInside(width, height, reserved);

            foreach (object item in all)
            {
                GridPosition position = GetGridPosition(item);
                bool outside = position.X < 0 || position.X >= width || position.Y < 0 || position.Y >= height;
                bool locked = !outside && reserved.Contains(position.Key(width));
                bool preservedPlayer = playerInventory && ShouldPreservePlayerItem(item);
                // Items outside the grid stay where they are and claim no key. Locked or preserved
                // items also stay, and their slot joins reserved so no other item is placed on top
                // of them.
                if (outside || locked || preservedPlayer)
                {
                    if (!outside) reserved.Add(position.Key(width));
                    continue;
                }
                movable.Add(item);
            }

            // Free positions are listed in row-major order, y outer and x inner, so sorted items
            // fill left to right and top to bottom, skipping reserved slots.
            List<GridPosition> available = new List<GridPosition>(Math.Max(0, width * height - reserved.Count));
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    GridPosition position = new GridPosition(x, y);
                    if (!reserved.Contains(position.Key(width))) available.Add(position);
                }
            // This is checked before the snapshot, so a refusal changes nothing. Merging only
            // removes items, so it cannot break this bound.
            if (movable.Count > available.Count) { summary = "nao ha posicoes livres suficientes sem mover slots protegidos"; return false; }

            // The snapshot covers every item, including unmoved ones, and is taken before merging
            // removes emptied items from rawItems.
            List<ItemSnapshot> snapshot = CreateSnapshot(all);
            try
            {
                MergeResult merge = default(MergeResult);
                // Merging happens only in Stacks mode. It removes emptied items from both rawItems
                // and movable, so the entries below are built from the surviving items.
                if (mode == OrganizeMode.Stacks) merge = MergeCompatibleStacks(rawItems, movable);
                List<SortEntry> entries = new List<SortEntry>(movable.Count);
                for (int i = 0; i < movable.Count; i++)
                {
                    object item = movable[i];
                    entries.Add(new SortEntry
                    {
                        Item = item,
                        OriginalIndex = i,
                        Category = ItemIdentity.GetCategory(item),
                        DisplayName = ItemIdentity.GetDisplayName(item),
                        InternalId = ItemIdentity.GetInternalId(item),
                        Quality = GetQuality(item),
                        Variant = GetVariant(item),
                        Stack = GetStack(item)
                    });
                }
                // Alphabetical mode uses CompareAlphabetical and every other mode uses
                // CompareStacks. The cast gives the conditional expression a common type.
                entries.Sort(mode == OrganizeMode.Alphabetical ? CompareAlphabetical : (Comparison<SortEntry>)CompareStacks);
                // Throwing here goes through the catch below, which restores the snapshot.
                if (entries.Count > available.Count) throw new InvalidOperationException("a lista organizada excedeu os slots livres");
                bool movedStack = false;
                // The i-th sorted entry goes to the i-th free slot. For example, on an 8-wide grid
                // with the hotbar reserved, the first entry lands at (0,1).
                for (int i = 0; i < entries.Count; i++)
                {
                    object item = entries[i].Item;
                    GridPosition destination = available[i];
                    GridPosition current = GetGridPosition(item);
                    // Only positions that differ are written. movedStack records whether anything
                    // moved, so notification is skipped when the order already matches.
                    if (current.X != destination.X || current.Y != destination.Y)
                    {
                        SetGridPosition(item, destination);
                        movedStack = true;
                    }
                }
                if (movedStack || merge.Changed) NotifyChanged(inventory);
                summary = mode == OrganizeMode.Stacks ? string.Format("{0} itens organizados; {1} pilhas esvaziadas", entries.Count, merge.Emptied) : string.Format("{0} itens organizados em A-Z", entries.Count);
                return true;
            }
            catch
            {
                // Restore rebuilds rawItems from the snapshot with the old stacks and positions,
                // which also brings back items the merge removed. The inventory is then notified
                // and the exception rethrown to Run.
                Restore(rawItems, snapshot);
                NotifyChanged(inventory);
                throw;
            }
        }

        private static bool ShouldPreservePlayerItem(object item)
        {
            Plugin plugin = Plugin.Instance;
            // Without a plugin instance, every player item is preserved and nothing in the player
            // inventory moves.
            if (plugin == null) return true;
            // Both field spellings are checked, and either one being true counts as equipped. This
            // applies only when PreserveEquipped is on.
            return plugin.PreserveEquipped.Value && (ReflectionTools.GetBool(item, "m_equiped", false) || ReflectionTools.GetBool(item, "m_equipped", false));
        }
        /// <summary>
        /// Changed is true when any units moved between stacks. Emptied counts the items removed
        /// because their stack reached zero.
        /// </summary>
        private struct MergeResult { internal bool Changed; internal int Emptied; }

        private static MergeResult MergeCompatibleStacks(IList rawItems, List<object> movable)
        {
            Dictionary<string, List<StackState>> groups = new Dictionary<string, List<StackState>>(StringComparer.Ordinal);
            List<StackState> states = new List<StackState>();
            foreach (object item in movable)
            {
                int max = GetMaxStack(item);
                // Unstackable items (max stack 1 or less) and items carrying custom data never
                // merge.
                if (max <= 1 || !HasNoCustomData(item)) continue;
                StackState state = new StackState { Item = item, OriginalStack = GetStack(item), MaxStack = max };
                state.Stack = state.OriginalStack;
                states.Add(state);
                // Items share a group only when every part of StackKey matches.
                string key = StackKey(item, max);
                if (!groups.TryGetValue(key, out List<StackState> group)) { group = new List<StackState>(); groups.Add(key, group); }
                group.Add(state);
            }
            bool changed = false;
            foreach (List<StackState> group in groups.Values)
            {
                if (group.Count < 2) continue;
                // Largest stacks come first as recipients and the smallest sit at the end as
                // donors. The recipient index advances when a stack fills, the donor index moves
                // down when it empties, and the loop stops when they meet. For example, with max
                // 50 and stacks 40, 30, 20: the 20 gives 10 to the 40, then 10 to the 30, leaving
                // 50, 40, 0.
                group.Sort((StackState left, StackState right) => right.Stack.CompareTo(left.Stack));
                for (int recipient = 0, donor = group.Count - 1; donor > recipient; donor--)
                {
                    StackState source = group[donor];
                    while (source.Stack > 0 && recipient < donor)
                    {
                        StackState target = group[recipient];
                        int room = target.MaxStack - target.Stack;
                        if (room <= 0) { recipient++; continue; }
                        int moved = Math.Min(room, source.Stack);
                        target.Stack += moved;
                        source.Stack -= moved;
                        changed = true;
                    }
                }
            }
            HashSet<object> removed = new HashSet<object>();
            foreach (StackState state in states)
            {
                // Only changed stacks are written back. Zero-stack items are then removed from the
                // live item list and from movable.
                if (state.Stack != state.OriginalStack) SetStack(state.Item, state.Stack);
                if (state.Stack <= 0) removed.Add(state.Item);
            }
            foreach (object item in removed) rawItems.Remove(item);
            if (removed.Count > 0) movable.RemoveAll(item => removed.Contains(item));
            return new MergeResult { Changed = changed, Emptied = removed.Count };
        }

        /// <summary>
        /// Joins internal ID, name token, quality, variant, max stack, m_worldLevel, crafter ID and
        /// crafter name with "|". Missing values become their defaults or empty strings.
        /// </summary>
        private static string StackKey(object item, int maxStack)
        {
            return string.Join("|", new[] {
                ItemIdentity.GetInternalId(item),
                ItemIdentity.GetNameToken(item),
                GetQuality(item).ToString(CultureInfo.InvariantCulture),
                GetVariant(item).ToString(CultureInfo.InvariantCulture),
                maxStack.ToString(CultureInfo.InvariantCulture),
                ReflectionTools.GetInt(item, "m_worldLevel", 0).ToString(CultureInfo.InvariantCulture),
                ReflectionTools.Get(item, "m_crafterID")?.ToString() ?? string.Empty,
                (ReflectionTools.Get(item, "m_crafterName") as string) ?? string.Empty
            });
        }

        /// <summary>
        /// Null custom data or an empty IDictionary counts as none. Other types are judged by a
        /// reflected Count, and any non-int or non-zero result counts as having data.
        /// </summary>
        private static bool HasNoCustomData(object item)
        {
            object data = ReflectionTools.Get(item, "m_customData");
            if (data == null) return true;
            IDictionary dictionary = data as IDictionary;
            if (dictionary != null) return dictionary.Count == 0;
            object count = ReflectionTools.Get(data, "Count");
            return count is int && (int)count == 0;
        }

        /// <summary>
        /// Max stack is at least 1. Stack is at least 0 and defaults to 1 when the field is
        /// missing.
        /// </summary>
        private static int GetMaxStack(object item) { return Math.Max(1, ReflectionTools.GetInt(ReflectionTools.Get(item, "m_shared"), "m_maxStackSize", 1)); }
        private static int GetStack(object item) { return Math.Max(0, ReflectionTools.GetInt(item, "m_stack", 1)); }
        private static void SetStack(object item, int amount) { ReflectionTools.Set(item, "m_stack", amount); }
        private static int GetQuality(object item) { return ReflectionTools.GetInt(item, "m_quality", 1); }
        private static int GetVariant(object item) { return ReflectionTools.GetInt(item, "m_variant", 0); }

        /// <summary>
        /// An exception or a non-int result yields the fallback.
        /// </summary>
        private static int ReadDimension(object inventory, string methodName, int fallback)
        {
            try { object value = ReflectionTools.Invoke(inventory, methodName); return value is int ? (int)value : fallback; }
            catch { return fallback; }
        }

        private static GridPosition GetGridPosition(object item)
        {
            object position = ReflectionTools.Get(item, "m_gridPos");
            // A missing position reads as (-1,-1), which Organize treats as outside the grid, so
            // such an item is never moved.
            return new GridPosition(ReflectionTools.GetInt(position, "x", -1), ReflectionTools.GetInt(position, "y", -1));
        }

        /// <summary>
        /// The new position is built with the two-int constructor when one exists. Otherwise a
        /// default instance gets x and y set, and a MissingFieldException is thrown if either
        /// cannot be set, which triggers a restore in Organize.
        /// </summary>
        private static void SetGridPosition(object item, GridPosition position)
        {
            PositionAccessor accessor = GetPositionAccessor(item.GetType());
            Type positionType = accessor.Field.FieldType;
            object boxed;
            if (accessor.Constructor != null) boxed = accessor.Constructor.Invoke(new object[] { position.X, position.Y });
            else
            {
                boxed = Activator.CreateInstance(positionType);
                if (!ReflectionTools.Set(boxed, "x", position.X) || !ReflectionTools.Set(boxed, "y", position.Y))
                    throw new MissingFieldException(positionType.FullName, "x/y");
            }
            accessor.Field.SetValue(item, boxed);
        }

        private static void NotifyChanged(object inventory)
        {
            ChangeNotifier notifier = GetChangeNotifier(inventory.GetType());
            // Uses the cached Changed method when there is one. Otherwise the m_onChanged delegate
            // is invoked, if present, with no arguments.
            if (notifier.Method != null) notifier.Method.Invoke(inventory, notifier.Arguments);
            else (ReflectionTools.Get(inventory, "m_onChanged") as Delegate)?.DynamicInvoke();
        }

        private static List<ItemSnapshot> CreateSnapshot(List<object> items)
        {
            List<ItemSnapshot> snapshot = new List<ItemSnapshot>(items.Count);
            // Position is kept as the raw object read from m_gridPos, so Restore writes back that
            // same value.
            foreach (object item in items) snapshot.Add(new ItemSnapshot { Item = item, Stack = GetStack(item), Position = ReflectionTools.Get(item, "m_gridPos") });
            return snapshot;
        }
        private static void Restore(IList rawItems, List<ItemSnapshot> snapshot)
        {
            // The snapshot preserves the original list order minus nulls, so the rebuilt list
            // keeps that order.
            rawItems.Clear();
            foreach (ItemSnapshot state in snapshot)
            {
                SetStack(state.Item, state.Stack);
                GetPositionAccessor(state.Item.GetType()).Field.SetValue(state.Item, state.Position);
                rawItems.Add(state.Item);
            }
        }

        /// <summary>
        /// Ties are broken by internal ID, then higher quality first, lower variant, larger stack,
        /// and finally original index.
        /// </summary>
        private static int CompareAlphabetical(SortEntry left, SortEntry right)
        {
            int result = DisplayNameComparer.Compare(left.DisplayName, right.DisplayName);
            if (result != 0) return result;
            result = InternalIdComparer.Compare(left.InternalId, right.InternalId);
            if (result != 0) return result;
            result = right.Quality.CompareTo(left.Quality);
            if (result != 0) return result;
            result = left.Variant.CompareTo(right.Variant);
            if (result != 0) return result;
            result = right.Stack.CompareTo(left.Stack);
            return result == 0 ? left.OriginalIndex.CompareTo(right.OriginalIndex) : result;
        }
        /// <summary>
        /// Category enum order comes first, then name, internal ID, higher quality, larger stack,
        /// variant and original index.
        /// </summary>
        private static int CompareStacks(SortEntry left, SortEntry right)
        {
            int result = left.Category.CompareTo(right.Category);
            if (result != 0) return result;
            result = DisplayNameComparer.Compare(left.DisplayName, right.DisplayName);
            if (result != 0) return result;
            result = InternalIdComparer.Compare(left.InternalId, right.InternalId);
            if (result != 0) return result;
            result = right.Quality.CompareTo(left.Quality);
            if (result != 0) return result;
            result = right.Stack.CompareTo(left.Stack);
            if (result != 0) return result;
            result = left.Variant.CompareTo(right.Variant);
            return result == 0 ? left.OriginalIndex.CompareTo(right.OriginalIndex) : result;
        }

        /// <summary>
        /// A MissingFieldException is thrown when the type lacks m_gridPos. That failure is not
        /// cached, so each call retries the lookup.
        /// </summary>
        private static PositionAccessor GetPositionAccessor(Type itemType)
        {
            lock (CacheLock)
            {
                if (PositionAccessors.TryGetValue(itemType, out PositionAccessor cached)) return cached;
                FieldInfo field = ReflectionTools.FindField(itemType, "m_gridPos");
                if (field == null) throw new MissingFieldException(itemType.FullName, "m_gridPos");
                PositionAccessor accessor = new PositionAccessor
                {
                    Field = field,
                    Constructor = field.FieldType.GetConstructor(new[] { typeof(int), typeof(int) })
                };
                PositionAccessors[itemType] = accessor;
                return accessor;
            }
        }
        /// <summary>
        /// Among instance methods named Changed whose parameters are all bool, the one with the
        /// most parameters wins, and it is called with all false. A parameterless Changed
        /// qualifies. A null result is cached too, so each type is searched once.
        /// </summary>
        private static ChangeNotifier GetChangeNotifier(Type inventoryType)
        {
            lock (CacheLock)
            {
                if (ChangeNotifiers.TryGetValue(inventoryType, out ChangeNotifier cached)) return cached;
                MethodInfo selected = null;
                foreach (MethodInfo method in inventoryType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.Name != "Changed") continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    bool booleanOnly = true;
                    foreach (ParameterInfo parameter in parameters) if (parameter.ParameterType != typeof(bool)) { booleanOnly = false; break; }
                    if (booleanOnly && (selected == null || parameters.Length > selected.GetParameters().Length)) selected = method;
                }
                ChangeNotifier notifier = new ChangeNotifier { Method = selected };
                if (selected != null)
                {
                    notifier.Arguments = new object[selected.GetParameters().Length];
                    for (int i = 0; i < notifier.Arguments.Length; i++) notifier.Arguments[i] = false;
                }
                ChangeNotifiers[inventoryType] = notifier;
                return notifier;
            }
        }
    }
}
