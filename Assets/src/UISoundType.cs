/*
 * UI sound kinds; NoMinus aliases Pop, and Max equals 9, the distinct values before it.
 */
using UnityEngine;

public enum UISoundType
{
    Reveal,
    Pop,
    NoMinus = Pop,
    PopPlus,
    Yes,
    YesPlus,
    NanoIntro,
    Prod,
    DrawOpen,
    DrawClose,
    Max
};
