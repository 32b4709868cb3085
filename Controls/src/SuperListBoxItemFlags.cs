/*
 * Packs an item's five yes-or-no states into separate bits of one byte, so any mix of them fits in
 * a single value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Controls;

/// <summary>
/// Flags makes combined values print as member lists; for example, IsSelectable | IsCollapsed is 1
/// + 8 = 9.
/// </summary>
[Flags]
internal enum SuperListBoxItemFlags : byte
{
    None =               0,
    IsSelectable =       1 << 0,                                            // determines whether the item is selectable or not
    IsHighlightable =    1 << 1,
    IsHighlighted =      1 << 2,
    IsCollapsed =        1 << 3,
    IsFilteredOut =      1 << 4
}
