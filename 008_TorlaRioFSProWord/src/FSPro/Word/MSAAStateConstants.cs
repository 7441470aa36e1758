/*
 * Lists the Microsoft Active Accessibility object-state bits as a [Flags] enum, so several states
 * combine with bitwise OR. For example, FOCUSED | SELECTED gives 0x6, and NORMAL (0) means no bit
 * is set.
 */
using System;


namespace FSPro.Word
{
    [Flags]
    public enum MSAAStateConstants
    {
        /* windows object states */
        STATE_SYSTEM_NORMAL             = 0x0,
        STATE_SYSTEM_UNAVAILABLE        = 0x1,            // Disabled
        STATE_SYSTEM_SELECTED           = 0x2,
        STATE_SYSTEM_FOCUSED            = 0x4,
        STATE_SYSTEM_PRESSED            = 0x8,
        STATE_SYSTEM_CHECKED            = 0x10,
        STATE_SYSTEM_MIXED              = 0x20,
        STATE_SYSTEM_READONLY           = 0x40,
        STATE_SYSTEM_HOTTRACKED         = 0x80,
        STATE_SYSTEM_DEFAULT            = 0x100,
        STATE_SYSTEM_EXPANDED           = 0x200,
        STATE_SYSTEM_COLLAPSED          = 0x400,
        STATE_SYSTEM_BUSY               = 0x800,
        STATE_SYSTEM_FLOATING           = 0x1000,
        STATE_SYSTEM_MARQUEED           = 0x2000,
        STATE_SYSTEM_ANIMATED           = 0x4000,
        STATE_SYSTEM_INVISIBLE          = 0x8000,
        STATE_SYSTEM_OFFSCREEN          = 0x10000,
        STATE_SYSTEM_SIZEABLE           = 0x20000,
        STATE_SYSTEM_MOVEABLE           = 0x40000,
        STATE_SYSTEM_SELFVOICING        = 0x80000,
        STATE_SYSTEM_FOCUSABLE          = 0x100000,
        STATE_SYSTEM_SELECTABLE         = 0x200000,
        STATE_SYSTEM_LINKED             = 0x400000,
        STATE_SYSTEM_TRAVERSED          = 0x800000,
        STATE_SYSTEM_MULTISELECTABLE    = 0x1000000,    /* Supports multiple selection */
        STATE_SYSTEM_EXTSELECTABLE      = 0x2000000,    /* Supports extended selection */
        STATE_SYSTEM_ALERT_LOW          = 0x4000000,    /* Alert of low importance */
        STATE_SYSTEM_ALERT_MEDIUM       = 0x8000000,    /* Alert of medium importance */
        STATE_SYSTEM_ALERT_HIGH         = 0x10000000,   /* Alert of high importance */
        STATE_SYSTEM_HASPOPUP           = 0x40000000,   /* This item has a pop up menu */
        /// <summary>
        /// Sets every bit from 0x1 through 0x10000000, the range used by UNAVAILABLE through
        /// ALERT_HIGH.
        /// </summary>
        STATE_SYSTEM_VALID              = 0x1fffffff
    }
}
