using System.Timers;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.Events;

using R2API.Utils;

using RoR2;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;

using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;

using HarmonyLib;
using MonoMod.Cil;

using BepInEx;
using BepInEx.Configuration;

using UnityStandardAssets.Effects;
using EntityStates;
using RoR2.Networking;
using IL.RoR2.ContentManagement;
using RoR2.Navigation;

namespace RoROverhaul
{
    /// <summary>
    /// A queued bomb spawn. spawnPosition is where it starts, raycastOrigin is where the ground is
    /// searched from, and velocityY is its initial vertical speed.
    /// </summary>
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
