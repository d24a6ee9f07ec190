/*
 * Builds configurable spawn rules for interactables and combat directors, then applies them while
 * a run is playing. Init fills the lookup tables that LoadResourceConfig needs for config key
 * names and blacklist defaults, so it has to run first. LoadResourceConfig reads five BepInEx
 * config files and parses one formula per resource or enemy group. It also makes a SpawnCard for
 * each resource. SceneSpawnPointsSet uses those cards and formulas to place minimum object counts
 * after a scene is generated, and OnActivatedCD applies per-group enemy spawn limits. OnEnabledCD
 * and OnDisabledCD track live directors, and SplitToSections re-implements a combat director tick
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using Sacrifice2;
using UnityEngine;

namespace RoROverhaul {
    internal class ConfigSpawn {
        /// <summary>
        /// Each name is the key in costs, weights, forceSpawns, itemSpawnSacrifice and cards, and
        /// is also the prefab name loaded under prefabs/networkedobjects. A duplicate name would
        /// make the Add calls in LoadResourceConfig throw.
        /// </summary>
        public static String[] resourcesToConfig = new String[]{
            "Barrel1",
            "CasinoChest",
            "CategoryChestDamage",
            "CategoryChestHealing",
            "CategoryChestUtility",
            "Chest1",
            "Chest1Stealthed",
            "Chest2",
            "ChestScanner",
            "Drone1Broken",
            "Drone2Broken",
            "Duplicator",
            "DuplicatorLarge",
            "DuplicatorMilitary",
            "DuplicatorWild",
            "EmergencyDroneBroken",
            "EquipmentBarrel",
            "EquipmentDroneBroken",
            "FlameDroneBroken",
            "GoldChest",
            "Lockbox",
            "LunarCauldron",
            "LunarChest",
            "MegaDroneBroken",
            "MissileDroneBroken",
            "RadarTower",
            "ScavBackpack",
            "ShrineBlood",
            "ShrineChance",
            "ShrineCleanse",
            "ShrineCleanseAll",
            "ShrineCombat",
            "ShrineGoldshoresAccess",
            "ShrineHealing",
            "ShrineRestack",
            "ShrineBoss",
            "TimedChest",
            "TripleShop",
            "TripleShopEquipment",
            "TripleShopLarge",
            "Turret1Broken",
        };
        /// <summary>
        /// Maps a resource name to the key shown in the config files. Resources without an entry
        /// use their own name as the key.
        /// </summary>
        public static Dictionary<string, string> toBetterVariant = new Dictionary<string, string>();
        /// <summary>
        /// Blacklisting only changes the default of the resource's WhitelistedSpawns entry to
        /// "0-1", which the help text treats as blacklisted. A value the user has already saved
        /// takes precedence.
        /// </summary>
        public static HashSet<string> blacklistedItems = new HashSet<string>();

        /// <summary>
        /// These parsed formulas are keyed by the internal resource name, not by the translated
        /// config key. LoadResourceConfig clears and rebuilds them.
        /// </summary>
        public static Dictionary<string, EvalNode> weights = new Dictionary<string, EvalNode>();
        public static Dictionary<string, EvalNode> forceSpawns = new Dictionary<string, EvalNode>();
        public static Dictionary<string, EvalNode> costs = new Dictionary<string, EvalNode>();
        /// <summary>
        /// Runtime-created SpawnCards, one per resource, used by SceneSpawnPointsSet to place
        /// forced spawns.
        /// </summary>
        public static Dictionary<string, SpawnCard> cards = new Dictionary<string, SpawnCard>();

        /// <summary>
        /// Only ever incremented, so ids stay unique for the session even after directors
        /// unregister.
        /// </summary>
        public static int directorCount = 0;

        /// <summary>
        /// Adding the same director twice throws, and OnDisabledCD's indexer throws for a director
        /// that OnEnabledCD never registered.
        /// </summary>
        public static Dictionary<CombatDirector, DirectorId> recorded = new Dictionary<CombatDirector, DirectorId>();

        /// <summary>
        /// These strings are matched against CombatDirector.customName in OnActivatedCD. The empty
        /// string therefore covers directors whose customName is empty.
        /// </summary>
        public static String[] enemyGroupsToConsider = new String[]{
            "", // normal mobs
            "Boss", // boss encounters or missed chances
            "Monsters" // teleport events
        };
        /// <summary>
        /// Gives the config key for each group, because an empty string would be an unusable key
        /// name.
        /// </summary>
        public static Dictionary<string, string> enemyGroupTranslations = new Dictionary<string, string>();
        public static Dictionary<string, EvalNode> enemySpawnLimit = new Dictionary<string, EvalNode>();

        public static Dictionary<string, EvalNode> itemSpawnSacrifice = new Dictionary<string, EvalNode>();

        public static int NumOfEnemiesOnTeam = 40;
        /// <summary>
        /// Parsed from the MaxSpawnCap entry, falling back to the formula "b"; the help text gives
        /// b as 40.
        /// </summary>
        public static EvalNode maximumEnemiesOnTeam;

        /// <summary>
        /// Calling this twice would throw on the duplicate Add calls, because none of these
        /// collections are cleared first.
        /// </summary>
        public static void Init() {
            toBetterVariant.Add("Turret1Broken", "StaticTurret");
            toBetterVariant.Add("ShrineBoss", "ShrineOfMountain");
            toBetterVariant.Add("ShrineRestack", "ShrineOfOrder");
            toBetterVariant.Add("ShrineHealing", "ShrineOfWoods");
            toBetterVariant.Add("ShrineGoldshoresAccess", "AltarOfGold");
            toBetterVariant.Add("ShrineCombat", "ShrineOfCombat");
            toBetterVariant.Add("ScavBackpack", "ScavengerBackpack");
            toBetterVariant.Add("DuplicatorLarge", "DuplicatorGreen");
            toBetterVariant.Add("DuplicatorMilitary", "DuplicatorRed");
            toBetterVariant.Add("DuplicatorWild", "DuplicatorBoss");
            toBetterVariant.Add("Chest1", "SmallChest");
            toBetterVariant.Add("Chest2", "LargeChest");            
            toBetterVariant.Add("Chest1Stealthed", "SmallChestHidden");
            toBetterVariant.Add("Barrel1", "Barrel");
            toBetterVariant.Add("CategoryChestDamage", "DamageBasedChest");
            toBetterVariant.Add("CategoryChestHealing", "HealingBasedChest");
            toBetterVariant.Add("CategoryChestUtility", "UtilityBasedChest");

            enemyGroupTranslations.Add("", "NonBossEnemySpawn");
            enemyGroupTranslations.Add("Boss", "BossSpawns");
            enemyGroupTranslations.Add("Monsters", "TeleporterEventEnemySpawn");

            blacklistedItems.Add("TripleShop");
            blacklistedItems.Add("TripleShopEquipment");
            blacklistedItems.Add("TripleShopLarge");
            blacklistedItems.Add("GoldChest");
            // below too good without scrap to not blacklist
            blacklistedItems.Add("EquipmentBarrel"); // equipment are lottery
            blacklistedItems.Add("Chest1");
            blacklistedItems.Add("Chest2");
            blacklistedItems.Add("Chest1Stealthed");
            // end
            blacklistedItems.Add("CasinoChest"); // terrible, low win rate
            blacklistedItems.Add("CategoryChestDamage");
            blacklistedItems.Add("CategoryChestHealing");
            blacklistedItems.Add("CategoryChestUtility");
        }

        /// <summary>
        /// The id is taken before the increment. The first director gets id 0 and leaves
        /// directorCount at 1, which is why the log prints directorCount-1.
        /// </summary>
        public static void OnEnabledCD(CombatDirector director) {
            recorded.Add(director, new DirectorId{id = directorCount++});
            Debug.Log("REGISTERED " + director.customName + " with " + (directorCount-1));
        }
        public static void OnDisabledCD(CombatDirector director) {
            Debug.Log("UNREGISTERED " + director.customName + " with " + recorded[director].id);
            recorded.Remove(director);
        }

        /// <summary>
        /// Uses b = 6 as the default value in the limit formula. The result is clamped to 0..600
        /// and rounded, so "b*2" gives 12, a result of 700 gives 600, and a negative result gives
        /// 0. Directors whose customName is not a configured group keep their existing limit.
        /// </summary>
        public static void OnActivatedCD(CombatDirector director) {
            Dictionary<string,float> dict = SacrificeArt.getDictionary();
            dict["b"] = 6f;
            if(enemySpawnLimit.ContainsKey(director.customName)) {
                int v = Mathf.RoundToInt(Mathf.Max(0, Mathf.Min(600, enemySpawnLimit[director.customName].Evaluate(dict))));
                director.maximumNumberToSpawnBeforeSkipping = v;
            }
        }

        /// <summary>
        /// Clears the formula and card dictionaries first so a reload does not throw on duplicate
        /// keys. Init's lookup tables must already be filled, because they decide the key names and
        /// the blacklist defaults.
        /// </summary>
        public static void LoadResourceConfig() {
            Debug.Log("Loading Spawnable Config");
            costs.Clear();
            weights.Clear();
            forceSpawns.Clear();
            cards.Clear();
            enemySpawnLimit.Clear();
            itemSpawnSacrifice.Clear();
            // Each file sits under BepInEx's config folder plus the mod's base path. Binding an
            // entry that is missing from a file adds it with the given default.
            ConfigFile weightConfig = new ConfigFile(BepInEx.Paths.ConfigPath + SacrificeArt.instance.baseConfigPath + "objectSpawnWeights.cfg", true);
            ConfigFile blacklistConfig = new ConfigFile(BepInEx.Paths.ConfigPath + SacrificeArt.instance.baseConfigPath + "sacrificeobjectsblacklist.cfg", true);
            ConfigFile dirCost = new ConfigFile(BepInEx.Paths.ConfigPath + SacrificeArt.instance.baseConfigPath + "objectSpawnDirectorCosts.cfg", true);
            ConfigFile forcedSpawnCount = new ConfigFile(BepInEx.Paths.ConfigPath + SacrificeArt.instance.baseConfigPath + "objectSpawnForced.cfg", true);
            ConfigFile enemySpawns = new ConfigFile(BepInEx.Paths.ConfigPath + SacrificeArt.instance.baseConfigPath + "enemySpawns.cfg", true);
            ConfigEntry<string> levelCap = enemySpawns.Bind<string>("MaxSpawnCap", "MaxSpawnCap", "b", "See the functionHelper for everything about functions. b=40, the higher this value the more mobs that can be alive at any one time, shared between all categories.");
            // FormulaParser.parse yields null for text it cannot parse, and the ?? then falls back
            // to the plain default formula instead of storing null.
            maximumEnemiesOnTeam = FormulaParser.parse(levelCap.Value) ?? FormulaParser.parse("b");
            foreach (string s in enemyGroupsToConsider) {
                // An empty or unknown customName is turned into a readable key through
                // enemyGroupTranslations, falling back to the raw name.
                ConfigEntry<string> spawnLimit = enemySpawns.Bind<string>("SpawnLimits", enemyGroupTranslations.ContainsKey(s) ? enemyGroupTranslations[s] : s, "b", "See the functionHelper for everything about functions. b stands for default/original value, the higher this value the more mobs that can spawn at once in this category.");
                enemySpawnLimit.Add(s, FormulaParser.parse(spawnLimit.Value) ?? FormulaParser.parse("b"));
            }
            // These Help/Info entries carry only explanatory descriptions; their values are never
            // read.
            weightConfig.Bind<string>("Help", "Info", "", "This file contains properties that you can tune to adjust how many 'lots' an item has for spawning, more 'lots' means the item will be considered more often. (ASSUMING IT CAN SPAWN NATURALLY, UNLIKE THE SCAVENGER BAG)\nb stands for default value, bb stands for the summed weight of the category.");
            blacklistConfig.Bind<string>("Help", "Info", "", "This file contains properties that you can tune to allow certain items to drop or not. If the value is above 0.5, it will spawn, below 0.5 it will be blacklisted. Only applies when Sacrifice is active.");
            forcedSpawnCount.Bind<string>("Help", "Info", "", "This file contains properties that you can tune to adjust how many of a certain object a particular level should spawn at minimum (these are spawned AFTER the game generates the level [before you start running around though]). Every one has a forced cap to 600ish, and 0 or less is ignored. Rounded to nearest integer.");
            dirCost.Bind<string>("Help", "Info", "", "This file contains properties that you can tune to adjust how much a particular feature costs for the director script (ASSUMING IT CAN SPAWN NATURALLY, UNLIKE THE SCAVENGER BAG). Simply put, everything the director places costs some amount of credits, that means that if it places a gold chest, it won't have much credits left over for other items. Making things cheaper means it can spawn more of other things, expensive has opposite effects.\nb stands for default value, bb stands for the cost of a barrel.");

            // Every resource gets a matching entry in each of the four files and in all five
            // dictionaries, so later lookups by resource name do not miss.
            foreach (string i in resourcesToConfig) {
                ConfigEntry<string> weight = weightConfig.Bind<string>("Weights", (toBetterVariant.ContainsKey(i) ? toBetterVariant[i] : i), "b", "See the functionHelper for everything about functions. b stands for default/original value, bb stands for the summed weight of the category.");
                ConfigEntry<string> fCost = dirCost.Bind<string>("DirectorCosts", (toBetterVariant.ContainsKey(i) ? toBetterVariant[i] : i), "b", "See the functionHelper for everything about functions. b stands for default/original value, bb stands for the cost of a barrel.");
                ConfigEntry<string> forcedSpawn = forcedSpawnCount.Bind<string>("ForcedSpawns", (toBetterVariant.ContainsKey(i) ? toBetterVariant[i] : i), "0", "See the functionHelper for everything about functions. b = 0.");
                // The default is "0-1" for blacklisted resources and "1" otherwise, giving a value
                // below or above the 0.5 threshold described in the help text.
                ConfigEntry<string> sacrificeSpawn = blacklistConfig.Bind<string>("WhitelistedSpawns", (toBetterVariant.ContainsKey(i) ? toBetterVariant[i] : i), (blacklistedItems.Contains(i) ? "0-1" : "1"), "See the functionHelper for everything about functions. b = 0 (undefined!). If the function returns a value greater than 0.5 (like 1) it will be treated as whitelisted, less (like -1) is blacklisted. Evaluated once every stage.");

                costs.Add(i, FormulaParser.parse(fCost.Value) ?? FormulaParser.parse("b"));
                weights.Add(i, FormulaParser.parse(weight.Value) ?? FormulaParser.parse("b"));
                // A forced-spawn formula that fails to parse falls back to "0", so nothing extra
                // is spawned.
                forceSpawns.Add(i, FormulaParser.parse(forcedSpawn.Value) ?? FormulaParser.parse("0"));
                // A failed parse falls back to the same blacklist-dependent default that the entry
                // was bound with.
                itemSpawnSacrifice.Add(i, FormulaParser.parse(sacrificeSpawn.Value) ?? FormulaParser.parse(blacklistedItems.Contains(i) ? "0-1" : "1"));

                // Only the prefab is set, loaded by the resource name. If no prefab exists under
                // that path, the card has a null prefab.
                SpawnCard sc = ScriptableObject.CreateInstance<SpawnCard>();
                sc.prefab = Resources.Load<GameObject>("prefabs/networkedobjects/" + i);
                sc.sendOverNetwork = true;
                sc.occupyPosition = true;
                cards.Add(i, sc);
            }
        }

        /// <summary>
        /// Runs only while a Run exists. It borrows the scene director's private rng through
        /// reflection, so forced placements follow that director's seed. Each forced formula is
        /// evaluated with b = 0.
        /// </summary>
        public static void SceneSpawnPointsSet(SceneDirector sceneDirector) {
            if (Run.instance) {
                DirectorPlacementRule placementRule = new DirectorPlacementRule{placementMode = DirectorPlacementRule.PlacementMode.Random};
                Xoroshiro128Plus rng = sceneDirector.GetFieldValue<Xoroshiro128Plus>("rng");
                Dictionary<string, float> dict = SacrificeArt.getDictionary();
                dict["b"] = 0f;
                foreach(string resource in resourcesToConfig) { // try to maintain minimum forced items
                    // The count is clamped to 0..500 and rounded, so a formula giving 2.6 spawns 3
                    // copies and anything 0 or below spawns none.
                    int v = Mathf.RoundToInt(Mathf.Max(0, Mathf.Min(500, forceSpawns[resource].Evaluate(dict)))); // cap to 500
                    // Each copy gets up to 10 random placement attempts. A copy that fails all 10
                    // is skipped, so fewer than v objects can appear.
                    for(int i=0;i<v;i++)
                        for(int j=0;j<10;j++) { // try 10 times
                            GameObject gameObject = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(cards[resource], placementRule, rng));
                            if (gameObject) {
                                PurchaseInteraction purchaseInteraction = gameObject.GetComponent<PurchaseInteraction>();
                                if (purchaseInteraction && purchaseInteraction.costType == CostTypeIndex.Money) {
                                    // Money-priced objects get their base cost scaled by the run's
                                    // difficulty, the same scaling a normally spawned purchasable
                                    // would show.
                                    purchaseInteraction.Networkcost = Run.instance.GetDifficultyScaledCost(purchaseInteraction.cost);
                                }
                                // Stops retrying once a copy has been placed, then moves on to the
                                // next copy.
                                break;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Re-implements one director update step using the private fields and methods of
        /// CombatDirector, reached by reflection. It returns false on every path.
        /// </summary>
        public static bool SplitToSections(CombatDirector __instance, float deltaTime) {
            if (__instance.targetPlayers) {
                float retargetTimer = __instance.GetFieldValue<float>("playerRetargetTimer");
                // When the timer would reach zero this tick, it is reset and a new target is
                // picked; otherwise it just counts down by deltaTime.
                if (retargetTimer - deltaTime <= 0.0f) {
                    // Retargeting then waits a random 1 to 10 seconds.
                    float timeFromNow = __instance.GetFieldValue<Xoroshiro128Plus>("rng").RangeFloat(1f, 10f);
                    __instance.SetFieldValue<float>("playerRetargetTimer", timeFromNow);
                    MethodInfo method = typeof(CombatDirector).GetMethod("PickPlayerAsSpawnTarget", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
                    method.Invoke(__instance, new object[]{});
                }
                else __instance.SetFieldValue<float>("playerRetargetTimer", retargetTimer - deltaTime);
            }
            // Spawning is attempted only once this timer has run down to zero or below.
            __instance.monsterSpawnTimer -= deltaTime;
            if (__instance.monsterSpawnTimer <= 0f) {
                bool spawned = false;
                // The team-size cap is NumOfEnemiesOnTeam rather than the maximumEnemiesOnTeam
                // formula. With 40 living monsters no spawn is tried unless the director ignores
                // team size.
                if (TeamComponent.GetTeamMembers(TeamIndex.Monster).Count < NumOfEnemiesOnTeam || __instance.ignoreTeamSizeLimit) {
                    MethodInfo method = typeof(CombatDirector).GetMethod("AttemptSpawnOnTarget", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
                    // With no current target it passes a null transform to the private spawn
                    // method, with approximate placement.
                    spawned = (bool)method.Invoke(__instance, new object[]{__instance.currentSpawnTarget ? __instance.currentSpawnTarget.transform : null, DirectorPlacementRule.PlacementMode.Approximate});
                }
                if (spawned) {
                    if (__instance.shouldSpawnOneWave)
                        __instance.SetFieldValue<bool>("hasStartedWave", true);
                    // After a successful spawn the timer grows by the series interval, so
                    // follow-up spawns in the same series come quickly.
                    __instance.monsterSpawnTimer += __instance.GetFieldValue<Xoroshiro128Plus>("rng").RangeFloat(__instance.minSeriesSpawnInterval, __instance.maxSeriesSpawnInterval);
                }
                else {
                    // After a failed attempt the timer grows by the reroll interval instead. The
                    // chosen monster card is dropped only if the director is set to reset on
                    // failure.
                    __instance.monsterSpawnTimer += __instance.GetFieldValue<Xoroshiro128Plus>("rng").RangeFloat(__instance.minRerollSpawnInterval, __instance.maxRerollSpawnInterval);
                    if (__instance.resetMonsterCardIfFailed)
                        __instance.currentMonsterCard = null;
                    // A one-wave director that has already spawned in its wave disables itself on
                    // the first failed attempt, which ends its wave.
                    if (__instance.shouldSpawnOneWave && __instance.GetFieldValue<bool>("hasStartedWave")) {
                        __instance.enabled = false;
                        return false;
                    }
                }
            }
            return false;
        }
    }
}
