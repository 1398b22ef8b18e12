/*
 * Two flag enums: AudioOption keeps sound kinds in the low bits and behaviour switches from bit 15
 * up, while AudioStreamOption numbers its own bits from zero.
 */
using System;
using UnityEngine;

internal class u
{
}

/// <summary>
/// オーディオ管理に用いられる設定オプション
/// </summary>
[Serializable, Flags]
public enum AudioOption {
    NONE            = 0,
    MUSIC           = 1 << 0,
    SFX             = 1 << 1,
    VOICE           = 1 << 2,
    
    /// <summary>
    /// Example: SFX | LOOP is 2 | 65536 = 65538.
    /// </summary>
    GLOBAL          = 1 << 15,
    LOOP            = 1 << 16,
    REPLAY          = 1 << 17,
    ONLY_ONE        = 1 << 18,
    OVERRIDE        = 1 << 19,
    FOLLOW          = 1 << 20,
    FOLLOW_STOP     = 1 << 21,
    PREVENT_STOP    = 1 << 22,
    LIMIT           = 1 << 23,
    PRIORITY        = 1 << 24,
    IGNORE_NULL     = 1 << 25,
}

/// <summary>
/// ストリーム再生に用いられる設定オプション
/// </summary>
[Flags]
public enum AudioStreamOption {
    NONE    = 0,
    /// <summary>
    /// This is 1, unlike AudioOption.LOOP (65536), so values of the two enums can't be mixed.
    /// </summary>
    LOOP    = 1 << 0,
}
