/*
 * These Harmony patches route several game systems through configurable formulas held by
 * SacrificeArt.instance and ConfigSpawn. Combat director simulation, spawn attempts and
 * enable/disable are passed to ConfigSpawn. Interactable card costs and weights are rescaled, and
 * the Bomb and Swarms artifact handlers are swapped for SacrificeArt event subscriptions. Monster
 * team items, Beetle Guard allies and luck rolls are also replaced. Formulas are evaluated against
 * a name-to-float dictionary in which keys such as "b" (a base value) and "n" (a count) are set
 * just before each call. Where a prefix returns false, the game's method is skipped and the
 * postfix alone produces the result.
 */
using System;
using System.Collections.Generic;

using R2API.Utils;

using RoR2;

using HarmonyLib;

using UnityEngine;
using UnityEngine.Networking;
using RoR2.Artifacts;

namespace RoROverhaul
{
    [HarmonyPatch(typeof(CombatDirector))]
    [HarmonyPatch("Simulate")]
    class Patch_12d
    {
        /// <summary>
        /// Whatever SplitToSections returns decides whether the game's Simulate still runs: true
        /// lets it run after this, false skips it for that tick.
        /// </summary>
        private static bool Prefix(CombatDirector __instance, float deltaTime, object ___moneyWaves)
        {
            return ConfigSpawn.SplitToSections(__instance, deltaTime);
        }
    }
    
    [HarmonyPatch(typeof(CombatDirector))]
    [HarmonyPatch("AttemptSpawnOnTarget")]
    class Patch_12
    {
        private static bool Prefix(
            CombatDirector __instance)
        {
            // ConfigSpawn sees the director before each spawn attempt. The true return keeps the
            // game's attempt running afterwards.
            ConfigSpawn.OnActivatedCD(__instance);
            return true;
        }
    }

    [HarmonyPatch(typeof(PickupPickerController))]
    [HarmonyPatch("FixedUpdateServer")]
    class Patch_13
    {
        /// <summary>
        /// Keeps one commandResist item on the current participant while their body is within the
        /// picker's cutoff distance, and takes one away when the body is missing or too far. The
        /// true return still runs the game's FixedUpdateServer afterwards.
        /// </summary>
        private static bool Prefix(
            PickupPickerController __instance,
            NetworkUIPromptController ___networkUIPromptController)
        {
            CharacterMaster participant = ___networkUIPromptController.currentParticipantMaster;
            if (participant)
            {
                if (participant.inventory)
                {
                    CharacterBody body = participant.GetBody();
                    // Squared lengths are compared to avoid a square root. With a cutoff of 10, a
                    // squared distance above 100 counts as out of range.
                    if (!body || (body.inputBank.aimOrigin - __instance.transform.position).sqrMagnitude > __instance.cutoffDistance * __instance.cutoffDistance)
                    {
                        participant.inventory.RemoveItem(SacrificeArt.instance.commandResist, 1);
                    }
                    else
                    {
                        // It is given only when the count is zero, so repeated ticks in range
                        // never stack more than one from this path.
                        if (participant.inventory.GetItemCount(SacrificeArt.instance.commandResist) == 0)
                        {
                            participant.inventory.GiveItem(SacrificeArt.instance.commandResist, 1);
                        }
                    }
                    
                }
            }

            return true;
        }
    }
    
    [HarmonyPatch(typeof(CombatDirector))]
    [HarmonyPatch("OnDisable")]
    class Patch_12a
    {
        private static bool Prefix(
            CombatDirector __instance)
        {
            // ConfigSpawn is told about each director before the game's OnDisable runs.
            ConfigSpawn.OnDisabledCD(__instance);
            return true;
        }
    }

    [HarmonyPatch(typeof(CombatDirector))]
    [HarmonyPatch("OnEnable")]
    class Patch_12b
    {
        private static bool Prefix(
            CombatDirector __instance)
        {
            // The same applies to enabling: ConfigSpawn is notified first, then the game's
            // OnEnable runs.
            ConfigSpawn.OnEnabledCD(__instance);
            return true;
        }
    }

    [HarmonyPatch(typeof(SceneDirector))]
    [HarmonyPatch("GenerateInteractableCardSelection")]
    class Patch_11
    {
        /// <summary>
        /// Always 1 here. It is passed as "bb" to the cost formula only, while the weight formula
        /// gets the category weight as "bb".
        /// </summary>
        static float BarrelCosts = 1;
        /// <summary>
        /// Keyed by spawn card object. It keeps the director credit cost seen the first time the
        /// card was rescaled.
        /// </summary>
        static Dictionary<SpawnCard, int> baseCosts = new Dictionary<SpawnCard, int>();
        /// <summary>
        /// Keyed by director card object. It keeps the selection weight seen the first time the
        /// card was rescaled.
        /// </summary>
        static Dictionary<DirectorCard, int> baseWeights = new Dictionary<DirectorCard, int>();

        static void Postfix(SceneDirector __instance, ref WeightedSelection<DirectorCard> __result)
        {
            // Logs each card name and weight of the game's own selection, which is thrown away at
            // the end.
            foreach (WeightedSelection<DirectorCard>.ChoiceInfo c in __result.choices)
            {
                Debug.LogWarning(c.value?.spawnCard?.name + " " + c.weight);
            }

            // Works on a copy of the stage's interactable categories and runs the scene director's
            // own generation event on it, so other listeners' changes are seen before rescaling.
            // The selection is then rebuilt from the rescaled copy.
            DirectorCardCategorySelection categories = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            categories.CopyFrom(ClassicStageInfo.instance.interactableCategories);
            var onGenerate = __instance.GetFieldValue<Action<SceneDirector, DirectorCardCategorySelection>>("onGenerateInteractableCardSelection");
            if (onGenerate != null)
            {
                onGenerate(__instance, categories);
            }

            // Each category is rescaled on its own.
            foreach (DirectorCardCategorySelection.Category c in categories.categories)
            {
                // A fresh variable set for each category, with "b" reset to 0 before any card sets
                // it.
                var vars = SacrificeArt.getDictionary();
                vars["b"] = 0f;

                foreach (DirectorCard card in c.cards)
                {
                    if (card.spawnCard != null)
                    {
                        // Only cards whose spawn card name is a key in ConfigSpawn.weights are
                        // rescaled. ConfigSpawn.costs is then indexed by the same name, so it must
                        // hold that key too.
                        if (ConfigSpawn.weights.ContainsKey(card.spawnCard.name))
                        {
                            vars["bb"] = BarrelCosts;
                            // The spawn card and the card are shared with later stages, so "b" is
                            // the value each had before its first rescale, not the scaled one.
                            if (!baseCosts.ContainsKey(card.spawnCard)) baseCosts[card.spawnCard] = card.spawnCard.directorCreditCost;
                            if (!baseWeights.ContainsKey(card)) baseWeights[card] = card.selectionWeight;
                            vars["b"] = baseCosts[card.spawnCard];
                            // Both results are floored at 1 before rounding, so a formula
                            // returning 0.2 gives 1.
                            card.spawnCard.directorCreditCost = Mathf.RoundToInt(Mathf.Max(1f, ConfigSpawn.costs[card.spawnCard.name].Evaluate(vars)));
                            // For the weight formula, "b" changes from the base cost to the card's
                            // base weight.
                            vars["b"] = baseWeights[card];
                            vars["bb"] = c.selectionWeight;
                            card.selectionWeight = Mathf.RoundToInt(Mathf.Max(1f, ConfigSpawn.weights[card.spawnCard.name].Evaluate(vars)));
                        }
                    }
                }
            }
            // Replaces the game's result with a selection built from the rescaled copy.
            __result = categories.GenerateDirectorCardWeightedSelection();
        }


    }
    
    [HarmonyPatch(typeof(DoppelgangerSpawnCard))]
    [HarmonyPatch("GetPreSpawnSetupCallback")]
    class Patch_09b
    {
        /// <summary>
        /// Wraps the game's pre-spawn callback. The original setup runs on the master first, then
        /// CreateDoppelganger adjusts the same master.
        /// </summary>
        private static Action<CharacterMaster> Postfix(Action<CharacterMaster> __result)
        {
            return delegate (CharacterMaster m)
            {
                __result(m);
                SacrificeArt.instance.CreateDoppelganger(m);
            };
        }

    }

    [HarmonyPatch(typeof(DoppelgangerInvasionManager))]
    [HarmonyPatch("FixedUpdate")]
    class Patch_09a
    {
        /// <summary>
        /// Skips the game's FixedUpdate everywhere. Only the server runs HandleDopplegangerFU in
        /// its place, and clients do nothing.
        /// </summary>
        private static bool Prefix()
        {
            if (!NetworkServer.active)
            {
                return false;
            }
            SacrificeArt.instance.HandleDopplegangerFU();
            return false;
        }
    }

    [HarmonyPatch(typeof(BombArtifactManager))]
    [HarmonyPatch("OnArtifactDisabled")]
    class Patch_07
    {
        /// <summary>
        /// Other artifacts keep the game's handler. For Bomb, any pending requests are dropped and
        /// both SacrificeArt handlers are unsubscribed. Removing a delegate that was never added
        /// does nothing in C#, so this also holds on clients.
        /// </summary>
        private static bool Prefix(ArtifactDef artifactDef)
        {
            if (artifactDef != RoR2Content.Artifacts.bombArtifactDef)
            {
                return true;
            }
            SacrificeArt.instance.bombRequests.Clear();
            RoR2Application.onFixedUpdate -= SacrificeArt.instance.ProcessBombQueue;
            GlobalEventManager.onCharacterDeathGlobal -= SacrificeArt.instance.OnServerCharacterDeathBombs;

            return false;
        }
    }

    [HarmonyPatch(typeof(BombArtifactManager))]
    [HarmonyPatch("OnArtifactEnabled")]
    class Patch_08
    {
        /// <summary>
        /// Clients and other artifacts keep the game's handler. On the server, ProcessBombQueue
        /// then runs every fixed update and OnServerCharacterDeathBombs runs on each character
        /// death, replacing the game's bomb behaviour.
        /// </summary>
        private static bool Prefix(ArtifactDef artifactDef)
        {
            if (!NetworkServer.active)
            {
                return true;
            }
            if (artifactDef != RoR2Content.Artifacts.bombArtifactDef)
            {
                return true;
            }
            
            RoR2Application.onFixedUpdate += SacrificeArt.instance.ProcessBombQueue;
            GlobalEventManager.onCharacterDeathGlobal += SacrificeArt.instance.OnServerCharacterDeathBombs;
            
            return false;
        }
    }

    [HarmonyPatch(typeof(SwarmsArtifactManager))]
    [HarmonyPatch("OnArtifactDisabled")]
    class Patch_06
    {
        /// <summary>
        /// For Swarms only, the game's disable handler is skipped and HandleMonsterSpawn stops
        /// receiving server spawn events.
        /// </summary>
        private static bool Prefix(ArtifactDef artifactDef)
        {
            if (artifactDef != RoR2Content.Artifacts.swarmsArtifactDef)
            {
                return true;
            }
            Debug.Log("Swarm Disabled!");
            SpawnCard.onSpawnedServerGlobal -= SacrificeArt.instance.HandleMonsterSpawn;

            return false;
        }
    }

    [HarmonyPatch(typeof(SwarmsArtifactManager))]
    [HarmonyPatch("OnArtifactEnabled")]
    class Patch_05
    {
        /// <summary>
        /// On the server, HandleMonsterSpawn runs for every spawn from a spawn card in place of the
        /// game's Swarms handler. Clients keep the game's handler.
        /// </summary>
        private static bool Prefix(ArtifactDef artifactDef)
        {
            if (artifactDef != RoR2Content.Artifacts.swarmsArtifactDef)
            {
                return true;
            }
            if (!NetworkServer.active)
            {
                return true;
            }

            Debug.Log("Swarm Enabled!");
            SpawnCard.onSpawnedServerGlobal += SacrificeArt.instance.HandleMonsterSpawn;

            return false;
        }
    }

    [HarmonyPatch(typeof(MonsterTeamGainsItemsArtifactManager))]
    [HarmonyPatch("OnServerStageBegin")]
    class Patch_04
    {
        /// <summary>
        /// Always skips the game's stage-start item grant.
        /// </summary>
        private static bool Prefix()
        {
            return false;
        }
        /// <summary>
        /// With the prefix returning false, the game's own grant is skipped and the monster team
        /// inventory gets the evolution.cfg rolls instead.
        /// </summary>
        private static void Postfix(ref int ___currentItemIterator, Inventory ___monsterTeamInventory)
        {
            // The iterator is passed by ref, so any change HandleSpawnNewItems makes is written
            // back to the manager's private field.
            SacrificeArt.instance.HandleSpawnNewItems(ref ___currentItemIterator, ___monsterTeamInventory);
        }
    }

    class Patch_03
    {
        /// <summary>
        /// Logs and skips the original method every time.
        /// </summary>
        private static bool Prefix()
        {
            Debug.LogWarning("ABANDONED!");
            return false;
        }
        /// <summary>
        /// Spawns player-team gold titans. Their number comes from goldTitanMultiSpawn, with "n"
        /// set to the player team's TitanGoldDuringTP count.
        /// </summary>
        private static void Postfix(EntityStates.EntityState __instance)
        {
            // A separate generator seeded from one treasureRng draw, which advances treasureRng by
            // one value.
            Xoroshiro128Plus trng = new Xoroshiro128Plus(SacrificeArt.instance.treasureRng.nextUlong);

            int count = Util.GetItemCountForTeam(TeamIndex.Player, RoR2Content.Items.TitanGoldDuringTP.itemIndex, true, true);
            if (count > 0)
            {
                var vars = SacrificeArt.getDictionary();
                vars["n"] = count;
                // The result is floored and kept at 0 or more. For example, 2.7 spawns 2 titans
                // and -1 spawns none.
                int sp = Mathf.FloorToInt(Mathf.Max(0f, SacrificeArt.instance.goldTitanMultiSpawn.Evaluate(vars)));
                Debug.LogWarning("\n\n\nSPAWNING: " + sp + "\n\n\n");
                for (int i = 0; i < sp; i++)
                {
                    // The anchor is the body position of the first connected player found whose
                    // position is not at the origin. If no player qualifies, it stays at
                    // Vector3.zero.
                    Vector3 playerPosition = Vector3.zero;
                    foreach (PlayerCharacterMasterController playerCharacterMasterController in PlayerCharacterMasterController.instances)
                    {
                        if (playerCharacterMasterController?.isConnected ?? false)
                        {
                            playerPosition = (playerCharacterMasterController.master.GetBody()?.coreTransform.position ?? playerPosition);
                            // A body standing at the origin is treated as no position, and the
                            // search goes on.
                            if (!Mathf.Approximately(playerPosition.sqrMagnitude, 0f))
                            {
                                break;
                            }
                        }
                    }

                    // The titan is placed at the nearest node between 20 and 130 units from that
                    // anchor.
                    DirectorPlacementRule directorPlacementRule = new DirectorPlacementRule
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.NearestNode,
                        minDistance = 20f,
                        maxDistance = 130f,
                        position = playerPosition
                    };

                    DirectorSpawnRequest dsr = new DirectorSpawnRequest(Resources.Load<SpawnCard>("SpawnCards/CharacterSpawnCards/cscTitanGoldAlly"), directorPlacementRule, trng);
                    // Team limits are ignored and the team is forced to Player, so every spawned
                    // titan is an ally.
                    dsr.ignoreTeamMemberLimit = true;
                    dsr.teamIndexOverride = TeamIndex.Player;
                    GameObject titanObject = DirectorCore.instance.TrySpawnObject(dsr);
                    if (titanObject)
                    {
                        CharacterMaster cm = titanObject.GetComponent<CharacterMaster>();
                        // Each spawned titan is recorded in titanGoldBossMasters.
                        SacrificeArt.instance.titanGoldBossMasters.Add(cm);
                        // "b" is 10 for both the HP and damage formulas. For the random item count
                        // it is 0, while "n" still holds the item count throughout.
                        vars["b"] = 10f;
                        cm.inventory.GiveItem(RoR2Content.Items.BoostHp, Mathf.RoundToInt(SacrificeArt.instance.goldTitanHP.Evaluate(vars)));
                        vars["b"] = 10f;
                        cm.inventory.GiveItem(RoR2Content.Items.BoostDamage, Mathf.RoundToInt(SacrificeArt.instance.goldTitanDmg.Evaluate(vars)));
                        vars["b"] = 0f;
                        cm.inventory.GiveRandomItems(Mathf.RoundToInt(SacrificeArt.instance.goldTitanOther.Evaluate(vars)));
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(CharacterBody), "UpdateBeetleGuardAllies")]
    class Patch_02
    {
        /// <summary>
        /// Always skips the game's ally update, so the postfix fully replaces it.
        /// </summary>
        private static bool Prefix()
        {
            return false;
        }

        private static void Postfix(CharacterBody __instance, ref float ___guardResummonCooldown)
        {
            // Summoning happens only on the server.
            if (NetworkServer.active)
            {
                // "l" counts the team's clovers, as in every other formula. Allies are only summoned
                // while fewer are deployed than the owner has Beetle Glands.
                int itemCount = __instance.inventory ? __instance.inventory.GetItemCount(RoR2Content.Items.BeetleGland) : 0;
                if (itemCount > 0)
                {
                    int deployedCount = __instance.master.GetDeployableCount(DeployableSlot.BeetleGuardAlly);
                    if (deployedCount < itemCount)
                    {
                        // The cooldown drops by one fixed timestep per call. A summon is attempted
                        // only once it reaches 0 or below.
                        ___guardResummonCooldown -= Time.fixedDeltaTime;
                        if (___guardResummonCooldown <= 0f)
                        {
                            GameObject gameObject;
                            DirectorSpawnRequest directorSpawnRequest = new DirectorSpawnRequest(
                                Resources.Load<SpawnCard>("SpawnCards/CharacterSpawnCards/cscBeetleGuardAlly"),
                                new DirectorPlacementRule
                                {
                                    placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                                    minDistance = 3f,
                                    maxDistance = 40f,
                                    spawnOnTarget = __instance.transform
                                },
                                RoR2Application.rng
                            );
                            // The summoner body is set so the spawn is tied to this character.
                            directorSpawnRequest.summonerBodyObject = __instance.gameObject;
                            gameObject = DirectorCore.instance.TrySpawnObject(directorSpawnRequest);
                            if (gameObject)
                            {
                                CharacterMaster master = gameObject.GetComponent<CharacterMaster>();
                                RoR2.CharacterAI.AIOwnership aiOwnership = gameObject.GetComponent<RoR2.CharacterAI.AIOwnership>();
                                RoR2.CharacterAI.BaseAI baseAI = gameObject.GetComponent<RoR2.CharacterAI.BaseAI>();
                                if (master)
                                {
                                    // Built here instead of through SacrificeArt.getDictionary,
                                    // with "n" as the deployed count before this summon.
                                    Dictionary<string, float> vars = new Dictionary<string, float>();
                                    vars.Add("cd", Run.instance.compensatedDifficultyCoefficient);
                                    vars.Add("d", Run.instance.difficultyCoefficient);
                                    vars.Add("pc", Run.instance.participatingPlayerCount);
                                    vars.Add("t", Run.instance.time);
                                    vars.Add("ft", Run.instance.fixedTime);
                                    vars.Add("n", deployedCount);
                                    vars.Add("l", Util.GetItemCountForTeam(TeamIndex.Player, RoR2Content.Items.Clover.itemIndex, true, true));
                                    vars.Add("b", 10f);
                                    // Damage boost uses the beetleDmg formula and HP boost uses the
                                    // beetleHP formula, with "b" set to 10 and 30 respectively.
                                    master.inventory.GiveItem(RoR2Content.Items.BoostDamage, Mathf.RoundToInt(SacrificeArt.instance.beetleDmg.Evaluate(vars)));
                                    vars["b"] = 30f;
                                    master.inventory.GiveItem(RoR2Content.Items.BoostHp, Mathf.RoundToInt(SacrificeArt.instance.beetleHP.Evaluate(vars)));
                                    vars["b"] = 0f;
                                    // The random item count is rounded first and used only if it
                                    // is at least 1. For example, 0.4 rounds to 0 and gives
                                    // nothing.
                                    int n = Mathf.RoundToInt(SacrificeArt.instance.beetleOther.Evaluate(vars));
                                    if (!(n < 1))
                                    {
                                        master.inventory.GiveRandomItems(n);
                                    }
                                    GameObject bodyObject = master.GetBodyObject();
                                    if (bodyObject)
                                    {
                                        Deployable deployable = bodyObject.GetComponent<Deployable>();
                                        // Registering the ally in the BeetleGuardAlly slot lets
                                        // the next GetDeployableCount include it, which limits
                                        // further summons.
                                        __instance.master.AddDeployable(deployable, DeployableSlot.BeetleGuardAlly);
                                    }
                                }
                                if (aiOwnership)
                                {
                                    // The summoner's master becomes the AI owner, and the summoner
                                    // body becomes the AI leader below.
                                    aiOwnership.ownerMaster = __instance.master;
                                }
                                if (baseAI)
                                {
                                    baseAI.leader.gameObject = __instance.gameObject;
                                }
                            }
                            // Here deployedCount is the count before this summon, and it is always
                            // below itemCount in this branch. So the cooldown is always set to 1
                            // second here.
                            ___guardResummonCooldown = ((deployedCount >= itemCount) ? 30f : 1f);
                        }
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(Util))]
    [HarmonyPatch("CheckRoll")]
    [HarmonyPatch(new Type[] { typeof(float), typeof(float), typeof(CharacterMaster) })]
    class Patch_01
    {
        // Always skips the game's roll, so the postfix sets the result.
        private static bool Prefix(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            return false;
        }

        /// <summary>
        /// Post-processes the luck mechanics.
        /// 
        /// 1 - (1-X%)^(L+1), and X%^(|L|+1) for negative L
        /// 
        /// Let X = Numerator
        /// Let L = Luck
        /// </summary>
        private static void Postfix(ref bool __result, float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            // A chance of zero or less always fails, whatever the luck.
            if (percentChance <= 0f)
            {
                __result = false;
                return;
            }

            // The reroll count is the size of the luck rounded up. For example, luck of -0.5 gives
            // 1, and negative luck needs every roll to pass instead of any.
            int luckInt = Mathf.CeilToInt(Mathf.Abs(luck));

            // A single draw between 0 and 1, inclusive, serves for every reroll.
            float roll = UnityEngine.Random.Range(0f, 100f) / 100f;
            // One draw is compared against the chance of at least one success in luck+1 tries, or
            // of all successes for negative luck. For example, a 10% chance with luck 1 gives
            // 1 - 0.9², which is 0.19, and with luck -1 gives 0.1², which is 0.01.
            float chance = Mathf.Max(0f, Mathf.Min(100f, percentChance)) / 100f;
            // The chance is clamped to 0–100% before use, so inputs above 100 behave as 100.
            if (roll <= (luck < 0f ? Mathf.Pow(chance, luckInt + 1) : 1f - Mathf.Pow(1f - chance, luckInt + 1)))
            {
                // wasLucky is set only when the roll passed but would have failed without luck.
                // For example, at 10% with luck 1, a roll of 0.15 passes (0.15 ≤ 0.19) and is
                // above 0.10. With negative luck, a pass needs a roll at or below chance^(k),
                // which is never above the bare chance, so this is never set.
                if (effectOriginMaster && roll > chance)
                {
                    GameObject bodyObject = effectOriginMaster.GetBodyObject();
                    if (bodyObject)
                    {
                        CharacterBody body = bodyObject.GetComponent<CharacterBody>();
                        if (body)
                        {
                            body.wasLucky = true;
                        }
                    }
                }

                __result = true;
            }
            else __result = false;
        }

    }
}
