/*
 * Plain data for one bomb: where it spawns, where a raycast starts, its base damage, the attacker,
 * its team and a vertical velocity.
 */
using System.Timers;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.Networking;

using R2API.Utils;

using RoR2;
using RoR2.CharacterAI;

using R2API;

using HarmonyLib;
using MonoMod.Cil;

using BepInEx;
using BepInEx.Configuration;

using EntityStates;

namespace RoROverhaul
{
    public struct BombRequest
    {
        public Vector3 spawnPosition;

        public Vector3 raycastOrigin;

        public float bombBaseDamage;

        public GameObject attacker;

        public TeamIndex teamIndex;

        public float velocityY;
    }
}
