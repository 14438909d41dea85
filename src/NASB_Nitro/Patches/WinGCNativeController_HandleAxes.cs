/*
 * Rescales a native controller state's sticks and triggers in a Harmony prefix that skips the
 * original axis handling. Sticks get a saturation zone and are limited to unit length. Triggers
 * are mapped to 0..1 with a dead zone below 0.4.
 */
using HarmonyLib;
using Nick;
using NASB_Nitro.Utils;
using System;
using UnityEngine;

namespace NASB_Nitro.Patches
{
    [HarmonyPatch(typeof(Nick.WinGCNativeController), "HandleAxes")]
    internal class WinGCNativeController_HandleAxes
    {
        private static bool Prefix(WinGCNativeController.GCState s)
        {
            // 1.0526315 is 1 / 0.95, so 0.95 maps to about 1.0 and 0.5 to about 0.526. Zero is
            // left unchanged.
            if (s.stick.x > 0f)
                s.stick.x = Mathf.Clamp(s.stick.x, 0f, 0.95f) * 1.0526315f;
            else if (s.stick.x < 0.0)
                s.stick.x = Mathf.Clamp(s.stick.x, -0.95f, 0f) * 1.0526315f;
            if (s.stick.y > 0.0)
                s.stick.y = Mathf.Clamp(s.stick.y, 0f, 0.95f) * 1.0526315f;
            else if (s.stick.y < 0.0)
                s.stick.y = Mathf.Clamp(s.stick.y, -0.95f, 0f) * 1.0526315f;
            // Half deflection already gives full output: 0.25 becomes 0.5, and anything past 0.5
            // becomes 1.
            if (s.cstick.x > 0.0)
                s.cstick.x = Mathf.Clamp(s.cstick.x, 0f, 0.5f) * 2f;
            else if (s.cstick.x < 0.0)
                s.cstick.x = Mathf.Clamp(s.cstick.x, -0.5f, 0f) * 2f;
            if (s.cstick.y > 0.0)
                s.cstick.y = Mathf.Clamp(s.cstick.y, 0f, 0.5f) * 2f;
            else if (s.cstick.y < 0.0)
                s.cstick.y = Mathf.Clamp(s.cstick.y, -0.5f, 0f) * 2f;
            // Scaling each axis separately can push a diagonal past unit length. Example: (1, 1)
            // has squared length 2 and becomes about (0.707, 0.707).
            if (s.stick.sqrMagnitude > 1.0)
                s.stick.Normalize();
            if (s.cstick.sqrMagnitude > 1.0)
                s.cstick.Normalize();
            // 0.625 is 1 / 1.6, so a raw 1.6 maps to 1. Example: raw 1.28 gives 0.8, then (0.8 -
            // 0.4) × 1.666666 gives about 0.667. Values from 0.35 up to 0.4 give 0.001.
            if (s.RT > 0.0)
                s.RT = Mathf.Clamp(s.RT, 0f, 1.6f) * 0.625f;
            if (s.RT < 0.4)
                s.RT = s.RT < 0.350000001490116 ?  0.0f: 0.001f;
            else
                s.RT = (s.RT - 0.4f) * 1.666666f;
            if (s.LT > 0.0)
                s.LT = Mathf.Clamp(s.LT, 0.0f, 1.6f) * 0.625f;

            // Same mapping as RT with the branches in the other order. A value of 0 or less ends
            // at 0.
            if (s.LT >= 0.4)
                s.LT = (s.LT - 0.4f) * 1.666666f;
            else if (s.LT < 0.350000001490116)
                s.LT = 0f;
            else
                s.LT = 0.001f;
            return false;

        }
    }
}
