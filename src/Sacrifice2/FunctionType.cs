/*
 * Lists eleven function kinds as enum members, from NEG to NONE, valued 0 through 10 in that
 * order.
 */
using UnityEngine;
using UnityEngine.Networking;

using R2API.Utils;

using RoR2;
using R2API;

using HarmonyLib;

using BepInEx;

using BepInEx.Configuration;
using RoR2.Artifacts;
using RoR2.CharacterAI;
using System.Runtime.CompilerServices;

namespace Sacrifice2
{
    public enum FunctionType
    { NEG, EXP, LOG, FLOOR, CEIL, ROUND, MAX, MIN, ABS, RAN, NONE }
}
