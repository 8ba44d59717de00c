/*
 * Combinable modifier-key flags; e.g. Control | Shift yields 0x0006.
 */
using System;

namespace Reef.Utilities
{
    // Declared in WinUser.h
    [Flags]
    public enum ModifierKeys : uint
    {
        Alt     = 0x0001,
        Control = 0x0002,
        Shift   = 0x0004,
        Win     = 0x0008
    }
}
