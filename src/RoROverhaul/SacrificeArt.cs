/*
 * Runs a set of server-side run modifiers driven by formulas that users write as text. Each
 * setting is read from its own config file, parsed into an EvalNode and later evaluated against a
 * fresh variable dictionary from getDictionary, usually with "b" set to that setting's default
 * value first. Awake loads prefabs, registers two hidden marker items, installs stat, run-start
 * and Harmony hooks, and reads every config once. SacrificeArtifaceHandler and
 * CommandArtifactHandler add or remove event handlers as those artifacts load and unload. The
 * spawn, item, bomb and invasion methods are public and share state through fields: the bomb
 * queue, the invasion timers, the per-stage treasure RNG, the static sceneVariables snapshot and
 * the inSpawn guard.
 */
using BepInEx;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Artifacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using On;
using System.Security;
using System.Security.Permissions;
using RoR2.CharacterAI;
using HarmonyLib;
using BepInEx.Configuration;

namespace RoROverhaul
{
    /// <summary>
    /// Registered as a BepInEx plugin that depends on R2API and its ItemAPI submodule, which Awake
    /// uses to register the CutDamage and CommandResist items.
    /// </summary>
    [BepInPlugin("com.lansazo.plugins.artifactmodifact", "ArtifactModifact", "1.5.1")]
    [BepInDependency("com.bepis.r2api")]
    [R2API.Utils.R2APISubmoduleDependency(nameof(ItemAPI))]
    public class SacrificeArt : BaseUnityPlugin
    {
        /// <summary>
        /// CommandCube prefab loaded in Awake. While the command handler is subscribed,
        /// OnDropletHitGroundServer spawns one of these in place of each item or equipment droplet.
        /// </summary>
        private GameObject commandCubePrefab;
        /// <summary>
        /// Customized drop table built from the sacrifice table in Awake. Its tier weights are
        /// overwritten from the tier formulas at each stage begin, and it picks the item for every
        /// sacrifice roll that succeeds.
        /// </summary>
        private CustomizedPickupDropTable dropTable;
        /// <summary>
        /// Index of the hidden DamageCut item. CharacterBody_RecalculateStats halves damage once
        /// per stack, so 3 stacks divide damage by 2^3 = 8.
        /// </summary>
        public ItemIndex CutDamage;
        /// <summary>
        /// Index of the hidden CommandResist item. Each stat recalculation that finds at least one
        /// stack adds the damageReductionAmt armor once and removes a single stack.
        /// </summary>
        public ItemIndex commandResist;
        /// <summary>
        /// Sacrifice drop-weight formulas for tier1, tier2, tier3, equip, lunar and boss.
        /// OnServerStageBeginSacrificeCompute evaluates them with b set to each one's default
        /// weight: 0.8, 0.2, 0.01, 0.05, 0.001 and 0.
        /// </summary>
        public Sacrifice2.EvalNode tier1;
        public Sacrifice2.EvalNode tier2;
        public Sacrifice2.EvalNode tier3;
        public Sacrifice2.EvalNode equip;
        public Sacrifice2.EvalNode lunar;
        public Sacrifice2.EvalNode boss;
        /// <summary>
        /// Invasion formulas read from invasion.cfg by InvasionConfig and evaluated by
        /// CreateDoppelganger and HandleDopplegangerFU.
        /// </summary>
        public Sacrifice2.EvalNode invasionAmt;
        public Sacrifice2.EvalNode invasionDmgCut;
        public Sacrifice2.EvalNode invasionHPCut;
        public Sacrifice2.EvalNode invasionExpCut;
        public Sacrifice2.EvalNode invasionGoldCut;
        public Sacrifice2.EvalNode invasionRandPerc;
        public Sacrifice2.EvalNode invasionGivenRatio;
        public Sacrifice2.EvalNode invasionDelta;
        /// <summary>
        /// Armor added for each CommandResist stack consumed. It is evaluated on the shared
        /// sceneVariables snapshot, with b forced to 0.
        /// </summary>
        public Sacrifice2.EvalNode damageReductionAmt;
        /// <summary>
        /// Ally formulas read by GenConfig. If their text fails to parse, CheckParser supplies
        /// constant fallbacks; goldTitanMultiSpawn gets its fallback in GenConfig itself.
        /// </summary>
        public Sacrifice2.EvalNode beetleHP;
        public Sacrifice2.EvalNode beetleDmg;
        public Sacrifice2.EvalNode beetleOther;
        /// <summary>
        /// Evolution formulas, all of which see n = stages cleared. MIAmount sets how many rolls
        /// HandleSpawnNewItems makes, the MIChance weights split each roll between outcomes, and
        /// MIAnyNum is the item count for the any-item outcome.
        /// </summary>
        public Sacrifice2.EvalNode MIAmount;
        public Sacrifice2.EvalNode MIChance1;
        public Sacrifice2.EvalNode MIChance2;
        public Sacrifice2.EvalNode MIChance3;
        public Sacrifice2.EvalNode MIChanceL;
        public Sacrifice2.EvalNode MIChanceA;
        public Sacrifice2.EvalNode MIAnyNum;
        /// <summary>
        /// Swarm formulas, applied by HandleMonsterSpawn to every enemy character spawn.
        /// </summary>
        public Sacrifice2.EvalNode SwarmAmt;
        public Sacrifice2.EvalNode SwarmHPCut;
        public Sacrifice2.EvalNode SwarmDmgCut;
        public Sacrifice2.EvalNode SwarmExpCut;
        public Sacrifice2.EvalNode SwarmGoldCut;
        public Sacrifice2.EvalNode goldTitanHP;
        public Sacrifice2.EvalNode goldTitanDmg;
        public Sacrifice2.EvalNode goldTitanOther;
        public Sacrifice2.EvalNode goldTitanMultiSpawn;

        /// <summary>
        /// Bomb formulas read by BombConfig. Each is evaluated with b set to its config default:
        /// 30, 4, 3, 1.5, 7, 4, 60 and 8 in field order.
        /// </summary>
        public Sacrifice2.EvalNode BmaxBombs;
        public Sacrifice2.EvalNode BbombsPerRadius;
        public Sacrifice2.EvalNode BspawnRad;
        public Sacrifice2.EvalNode Bdmg;
        public Sacrifice2.EvalNode BblastRadius;
        public Sacrifice2.EvalNode BspawnRadPerRad;
        public Sacrifice2.EvalNode BmaxFall;
        public Sacrifice2.EvalNode Bfuse;

        /// <summary>
        /// Built by LoadSacrificeFormula. It maps a dying character's HealthComponent to the chance
        /// passed to Util.CheckRoll, and stays null until LoadConfig has run.
        /// </summary>
        private SacrificeChance calculationFunc;
        /// <summary>
        /// Set in Awake. OnServerStageBeginSacrificeCompute reads the tier formulas through this
        /// static reference.
        /// </summary>
        public static SacrificeArt instance;
        private Patch_03 keeper;

        /// <summary>
        /// Nested game types looked up by name through reflection in Awake. TeleporterCharging
        /// supplies the method that the Patch_03 prefix and postfix are attached to.
        /// </summary>
        public Type TeleporterCharging;
        public Type DirectorMoneyWave;
        /// <summary>
        /// Reassigned by every config-reading method, so after LoadConfig it refers to whichever
        /// file was opened last. Each method reads its values straight after binding them.
        /// </summary>
        static ConfigFile CustomConfigFile { get; set; }

        /// <summary>
        /// Seeded with 0 here and reseeded from the run's treasureRng at every server stage begin.
        /// The drop table receives it for each sacrifice drop.
        /// </summary>
        public Xoroshiro128Plus treasureRng = new Xoroshiro128Plus(0ul);
        /// <summary>
        /// Invasion timers, in run-stopwatch seconds. Run_Start sets nextInvasionTime to -1000 as a
        /// "not scheduled" mark, and HandleDopplegangerFU treats any value below -100 as
        /// unscheduled.
        /// </summary>
        public float lastInvasionTime = 0f;
        public float nextInvasionTime = 0f;

        private delegate float SacrificeChance(HealthComponent hc);

        /// <summary>
        /// Adjusts each enemy character spawn and then multiplies it. The spawned master gets cut
        /// or boost items and reduced death rewards, and the same spawn request is then retried
        /// SwarmAmt - 1 times.
        /// </summary>
        public void HandleMonsterSpawn(SpawnCard.SpawnResult result)
        {

            if (!result.success)
            {
                return;
            }
            // Only character spawns are touched; interactables and other spawn cards pass through
            // unchanged.
            if (result.spawnRequest.spawnCard is CharacterSpawnCard)
            {
                // Spawns forced onto the player team keep their stats and are not duplicated.
                if (result.spawnRequest.teamIndexOverride == TeamIndex.Player)
                {
                    return;
                }

                CharacterMaster chr = result.spawnedInstance.gameObject.GetComponent<CharacterMaster>();

                // One dictionary serves all five formulas here, so they all see the same r value.
                Dictionary<String, float> dict = getDictionary();

                if (chr)
                {
                    // A positive result gives CutHp or CutDamage stacks, and a negative result
                    // gives the matching Boost item with the sign flipped. A result of 0 gives 0
                    // stacks of the cut item. For example, HPDec = -2 gives 2 BoostHp.
                    int numHP = Mathf.RoundToInt(SwarmHPCut.Evaluate(dict));
                    int numDmg = Mathf.RoundToInt(SwarmDmgCut.Evaluate(dict));
                    float numExp = SwarmExpCut.Evaluate(dict);
                    float numGold = SwarmGoldCut.Evaluate(dict);

                    if (numHP < 0)
                        chr.inventory.GiveItem(ItemIndex.BoostHp, -numHP);
                    else
                        chr.inventory.GiveItem(ItemIndex.CutHp, numHP);
                    if (numDmg < 0)
                        chr.inventory.GiveItem(ItemIndex.BoostDamage, -numDmg);
                    else
                    {
                        UnityEngine.Debug.Log("cutting damage: " + numDmg.ToString());
                        chr.inventory.GiveItem(CutDamage, numDmg);
                    }
                    // The body may not exist yet. The null-conditional then leaves deathReward
                    // null, and the rewards are left untouched.
                    var deathReward = chr.GetBodyObject()?.GetComponent<DeathRewards>();
                    if (deathReward)
                    {
                        // Rewards scale by 2^(-f), and the result is floored and cast to uint.
                        // With f = 1, an expReward of 25 becomes floor(12.5) = 12; with f = -1 it
                        // doubles to 50.
                        deathReward.expReward = (uint)Mathf.Floor(deathReward.expReward * Mathf.Pow(2, -numExp));
                        deathReward.goldReward = (uint)Mathf.Floor(deathReward.goldReward * Mathf.Pow(2, -numGold));
                    }
                }
                // inSpawn is raised only around each extra TrySpawnObject. If that nested spawn
                // reaches this handler again, the copy still gets its items and reward cuts, but
                // it does not spawn copies of its own.
                if (!inSpawn)
                {
                    // AmountToSpawn counts the original spawn, hence the -1. The default of 2
                    // gives one extra spawn, and results that round to 1 or less give none.
                    int amtSpawn = Mathf.RoundToInt(SwarmAmt.Evaluate(dict)) - 1;
                    for (int i = 0; i < amtSpawn; ++i)
                    {
                        inSpawn = true;
                        DirectorCore.instance.TrySpawnObject(result.spawnRequest);
                        inSpawn = false;
                    }
                }
            }
        }

        public void HandleSpawnNewItems(ref int CII, Inventory i)
        {

            Dictionary<String, float> dict = getDictionary();
            // n is added only for these formulas; getDictionary does not provide it.
            dict.Add("n", Run.instance.stageClearCount);
            int amt = Mathf.RoundToInt(Mathf.Max(0, MIAmount.Evaluate(dict)));
            while (CII <= amt)
            {
                HandleMonsterTeamSpawn(ref CII, i);
            }
        }

        /// <summary>
        /// Makes one weighted roll, gives the result to I, then increments CII. Each call builds
        /// its own dictionary, so r differs between rolls.
        /// </summary>
        public void HandleMonsterTeamSpawn(ref int CII, Inventory I)
        {
            Dictionary<String, float> dict = getDictionary();
            
            dict.Add("n", Run.instance.stageClearCount);

            // Weights are clamped at 0 and summed into cumulative bounds. With the defaults 0.8,
            // 0.2, 0.01, 0.001 and 0.02, the bounds are 0.8, 1.0, 1.01, 1.011 and 1.031. rval is a
            // uniform draw times 1.031, so rval 0.9 lands in tier 2 and rval 1.02 in the any-item
            // branch. A negative weight clamps to 0 and leaves its bracket empty.
            float mic1 = Mathf.Max(0, MIChance1.Evaluate(dict));
            float mic2 = Mathf.Max(0, MIChance2.Evaluate(dict)) + mic1;
            float mic3 = Mathf.Max(0, MIChance3.Evaluate(dict)) + mic2;
            float mic4 = Mathf.Max(0, MIChanceL.Evaluate(dict)) + mic3;
            float mic5 = Mathf.Max(0, MIChanceA.Evaluate(dict)) + mic4;
            float rval = Run.instance.spawnRng.nextNormalizedFloat * mic5;
            // The first test is <= while the rest are <. If every weight is 0, mic5 and rval are
            // both 0, so the roll still lands here and gives a tier 1 item.
            if (rval <= mic1)
            {
                I.GiveItem(Run.instance.spawnRng.NextElementUniform(ItemCatalog.tier1ItemList), 1);
            }
            else if (rval < mic2)
            {
                I.GiveItem(Run.instance.spawnRng.NextElementUniform(ItemCatalog.tier2ItemList), 1);
            }
            else if (rval < mic3)
            {
                I.GiveItem(Run.instance.spawnRng.NextElementUniform(ItemCatalog.tier3ItemList), 1);
            }
            else if (rval < mic4)
            {
                I.GiveItem(Run.instance.spawnRng.NextElementUniform(ItemCatalog.lunarItemList), 1);
            }
            else
            {
                // The last bracket gives round(max(0, MIAnyNum)) random items at once instead of a
                // single item.
                I.GiveRandomItems(Mathf.RoundToInt(Mathf.Max(0, MIAnyNum.Evaluate(dict))));
            }
            CII++;
        }   
        //CommandArtifactManager
        public void CommandArtifactHandler(RunArtifactManager run, bool loading) {
            // Subscribes the droplet replacement while the artifact is loaded and removes it on
            // unload. Removing a handler that was never added leaves the event unchanged.
            if (loading)
            {
                PickupDropletController.onDropletHitGroundServer += OnDropletHitGroundServer;
            }
            else
            {
                PickupDropletController.onDropletHitGroundServer -= OnDropletHitGroundServer;
            }
        }
        /// <summary>
        /// Runs on the server for each droplet that lands. For item or equipment pickups it spawns
        /// a command cube carrying that pickup index and its choice options. It then sets
        /// shouldSpawn to false so the normal pickup is not created as well.
        /// </summary>
        private void OnDropletHitGroundServer(ref GenericPickupController.CreatePickupInfo createPickupInfo, ref bool shouldSpawn)
        {
            PickupIndex pickupIndex = createPickupInfo.pickupIndex;
            PickupDef pickupDef = PickupCatalog.GetPickupDef(pickupIndex);
            // An index of None on both means the pickup is neither an item nor equipment. Those
            // droplets, and unknown indices with no def, spawn as usual.
            if (pickupDef != null && (pickupDef.itemIndex != ItemIndex.None || pickupDef.equipmentIndex != EquipmentIndex.None))
            {
                GameObject pickerObject = UnityEngine.Object.Instantiate<GameObject>(commandCubePrefab, createPickupInfo.position, createPickupInfo.rotation);
                pickerObject.GetComponent<PickupIndexNetworker>().NetworkpickupIndex = pickupIndex;
                pickerObject.GetComponent<PickupPickerController>().SetOptionsFromPickupForCommandArtifact(pickupIndex);
                // The pickup index and options are set before NetworkServer.Spawn, so the object
                // is already configured when it is spawned on the network.
                NetworkServer.Spawn(pickerObject);
                shouldSpawn = false;
            }
        }

        /// <summary>
        /// Registered in Awake for every stage, whatever artifacts are enabled. It reseeds
        /// treasureRng from the run's treasureRng and sets ConfigSpawn.NumOfEnemiesOnTeam from its
        /// formula with b = 40, rounded and clamped to 0..500. A result of 612.4 becomes 500, and
        /// -3 becomes 0.
        /// </summary>
        private void OnServerStageBegin(Stage stage)
        {
            treasureRng.ResetSeed(Run.instance.treasureRng.nextUlong);
            Dictionary<String, float> dict = getDictionary();

            dict["b"] = 40f;

            ConfigSpawn.NumOfEnemiesOnTeam = Mathf.RoundToInt(Mathf.Max(0, Mathf.Min(500, ConfigSpawn.maximumEnemiesOnTeam.Evaluate(dict))));
        }

        //ArtifactOfSacrifice

        public void SacrificeArtifaceHandler(RunArtifactManager run, bool loading) {
                                

            // Loading re-reads every config file through LoadConfig, so edits made since Awake
            // take effect when the artifact is enabled. Unloading removes the same four handlers.
            if (loading)
            {
                LoadConfig();
                SceneDirector.onGenerateInteractableCardSelection += OnGenerateInteractableCardSelection1;
                GlobalEventManager.onCharacterDeathGlobal += OnServerCharacterDeath;
                SceneDirector.onPrePopulateSceneServer += OnPrePopulateSceneServer;
                Stage.onServerStageBegin += OnServerStageBeginSacrificeCompute;
            }
            else {
                SceneDirector.onGenerateInteractableCardSelection -= OnGenerateInteractableCardSelection1;
                    
                GlobalEventManager.onCharacterDeathGlobal -= OnServerCharacterDeath;
                SceneDirector.onPrePopulateSceneServer -= OnPrePopulateSceneServer;
                Stage.onServerStageBegin -= OnServerStageBeginSacrificeCompute;
            }
        }

        /// <summary>
        /// Filters the interactable card pool for a scene. A card is dropped when its prefab name
        /// has a formula in ConfigSpawn.itemSpawnSacrifice that evaluates below 0.5. It is kept
        /// otherwise, including every prefab with no entry.
        /// </summary>
        private static void OnGenerateInteractableCardSelection1(SceneDirector sceneDirector, DirectorCardCategorySelection dccs)
        {
            dccs.RemoveCardsThatFailFilter(OffersChoice);

            bool OffersChoice(DirectorCard card)
            {
                GameObject prefab = card.spawnCard.prefab;
                Debug.LogWarning("---------------------------\nGENERATING CHOICES\n--------------------\nName:" + prefab.name);
                if (ConfigSpawn.itemSpawnSacrifice.ContainsKey(prefab.name))
                {
                    Sacrifice2.EvalNode val = ConfigSpawn.itemSpawnSacrifice[prefab.name];
                    // sceneVariables is the snapshot taken in OnPrePopulateSceneServer. This is a
                    // static local function and cannot build one per card, so every card in a
                    // scene sees the same values, including the same "r".
                    float EVAL = val.Evaluate(sceneVariables);
                    Debug.LogWarning("Spawning? " + (EVAL >= 0.5).ToString());
                    // 0.5 is the cut-off, so a constant formula of 1 keeps the card and a constant
                    // 0 removes it.
                    return EVAL >= 0.5;
                }
                return true;
            }
        }

        /// <summary>
        /// Recomputes the drop table weights once per stage. Each formula gets b equal to its
        /// tier's default weight, so a tier1 formula of "b * 2" gives weight 1.6. All six share one
        /// dictionary and therefore one r. OGenerateWeightedSelection runs last so that the new
        /// weights take effect.
        /// </summary>
        private void OnServerStageBeginSacrificeCompute(Stage obj) {
            UnityEngine.Debug.Log("STAGE BEGAN!");
            Dictionary<String, float> dict = getDictionary();
            dict["b"] = 0.8f;
            dropTable.Otier1Weight = SacrificeArt.instance.tier1.Evaluate(dict);
            dict["b"] = 0.2f;
            dropTable.Otier2Weight = SacrificeArt.instance.tier2.Evaluate(dict);
            dict["b"] = 0.01f;
            dropTable.Otier3Weight = SacrificeArt.instance.tier3.Evaluate(dict);
            dict["b"] = 0.001f;
            dropTable.OlunarWeight = SacrificeArt.instance.lunar.Evaluate(dict);
            dict["b"] = 0.05f;
            dropTable.OequipmentWeight = SacrificeArt.instance.equip.Evaluate(dict);
            dict["b"] = 0.0f;
            dropTable.ObossWeight = SacrificeArt.instance.boss.Evaluate(dict);
            dropTable.OGenerateWeightedSelection(Run.instance);
        }

        /// <summary>
        /// Sacrifice death handler. It rolls the computed chance and, on success, drops one item
        /// from the custom table at the victim's core position. Victims without a master are
        /// ignored, as are minions killed by their own team.
        /// </summary>
        private void OnServerCharacterDeath(DamageReport damageReport)
        {
            if (!damageReport.victimMaster)
            {
                return;
            }
            if (damageReport.attackerTeamIndex == damageReport.victimTeamIndex && damageReport.victimMaster.minionOwnership.ownerMaster)
            {
                return;
            }

            // The chance comes from calculationFunc, so LoadConfig must have run before any death
            // is handled.
            float rval = CalculateSacrificeRoll(damageReport.victim);
          
            if (Util.CheckRoll(rval))
            {
                Debug.Log("yes I rolled into here!");
                // treasureRng is reseeded each stage, so drop choices follow the run's treasure
                // seed rather than spawnRng.
                PickupIndex pickupIndex = dropTable.GenerateDrop(treasureRng);
                Debug.Log("Choice: " + pickupIndex);
                // A none result means no droplet is created for this death.
                if (pickupIndex == PickupIndex.none)
                {
                    return;
                }
                // The droplet starts at the victim body's center with an upward velocity of 20.
                PickupDropletController.CreatePickupDroplet(pickupIndex, damageReport.victimBody.corePosition, Vector3.up * 20f);
            }
        }

        /// <summary>
        /// Evaluates calculationFunc and logs the value. NaN has already been turned into 0 inside
        /// the function.
        /// </summary>
        private float CalculateSacrificeRoll(HealthComponent hc)
        {
            float EV = calculationFunc.Invoke(hc);
            Debug.Log("CHANCE: " + EV.ToString());
            return EV;
        }

        /// <summary>
        /// Static snapshot of the variables taken when a scene is populated. The card filter reads
        /// it, and CharacterBody_RecalculateStats writes b = 0 into it before evaluating the armor
        /// formula. Until the first population it is an empty dictionary.
        /// </summary>
        private static Dictionary<String, float> sceneVariables = new Dictionary<String, float>();
        /// <summary>
        /// Captures the variables once before the scene is populated, so every card check in that
        /// scene uses the same values.
        /// </summary>
        private void OnPrePopulateSceneServer(SceneDirector sceneDirector)
        {
            sceneVariables = getDictionary();
            sceneDirector.interactableCredit = sceneDirector.interactableCredit;
        }

        /// <summary>
        /// Reads invasion.cfg. Bind writes each key with its default when the file lacks it. Each
        /// text value is parsed, and a failed parse (null) falls back to the default as a constant
        /// formula.
        /// </summary>
        private void InvasionConfig()
        {
            // The path joins the BepInEx config folder, the subfolder and file prefix in
            // baseConfigPath, and the file name. The true argument asks BepInEx to save the file
            // on creation.
            CustomConfigFile = new ConfigFile(Paths.ConfigPath + baseConfigPath + "invasion.cfg", true);
            UnityEngine.Debug.Log("Loading Invansion Artifact Config");
            ConfigEntry<string> formInvPerc = CustomConfigFile.Bind("InvasionArtifact",
                "Doppleganger_to_player_ratio",
                "1",
                "A function that determines the number of dopplegangers to spawn per person. :). See the functionHelper for everything about functions.");

            ConfigEntry<string> formDel = CustomConfigFile.Bind("InvasionArtifact",
                "Doppleganger_spawn_delta",
                "600",
                "A function that determines the time between invasions in seconds. See the functionHelper for everything about functions.");

            ConfigEntry<string> formHealthCut = CustomConfigFile.Bind("InvasionArtifact",
                "HealthCut",
                "0",
                "A function that determines the number of health cuts (or boosts if negative) to give to the dopplegangers. See the functionHelper for everything about functions.");

            ConfigEntry<string> formDmgCut = CustomConfigFile.Bind("InvasionArtifact",
                "DamageCut",
                "0",
                "A function that determines the number of damage cuts (or boosts if negative) to give to the dopplegangers. See the functionHelper for everything about functions.");

            ConfigEntry<string> formExperienceCut = CustomConfigFile.Bind("InvasionArtifact",
                "EXPCut",
                "0",
                "A function that determines the number of exp cuts (or boosts if negative) to give to the dopplegangers. A boost for this is multiplying by 2, or cut by 2. See the functionHelper for everything about functions.");

            ConfigEntry<string> formGoldCut = CustomConfigFile.Bind("InvasionArtifact",
                "GoldCut",
                "0",
                "A function that determines the number of gold cuts (or boosts if negative) to give to the dopplegangers. A boost for this is multiplying by 2, or cut by 2. See the functionHelper for everything about functions.");

            ConfigEntry<string> formRandAmt = CustomConfigFile.Bind("InvasionArtifact",
                "RandomizedAmount",
                "0.0",
                "A function that determines how many items are randomized (instead of copied) when spawning the doppleganger. See the functionHelper for everything about functions.");

            ConfigEntry<string> formGivenRatio = CustomConfigFile.Bind("InvasionArtifact",
                "ItemGivenPercentChange",
                "0.0",
                "A function that determines how many items are added (or if negative, removed) when spawning the doppleganger. This is on the scale of -100 to +infinity, where -100 removes all items, +100 doubles the count of items, +200 triples, etc. All items added will be randomly selected. See the functionHelper for everything about functions.\nSo if I had 3 items, a value of 0 yields a doppleganger with 3 items (no change), a value of 100 would yield a doppleganger with 6 items (3 randomized if randomizedAmount above is 0), -33 would yield a doppleganger with only 2 items. Hard cap at 600 items >:(");



            // CreateDoppelganger treats RandomizedAmount and ItemGivenPercentChange as
            // percentages, dividing by 100 before using them.
            invasionAmt = Sacrifice2.FormulaParser.parse(formInvPerc.Value) ?? Sacrifice2.FormulaParser.parse("1.0");
            invasionDelta = Sacrifice2.FormulaParser.parse(formDel.Value) ?? Sacrifice2.FormulaParser.parse("600");
            invasionDmgCut = Sacrifice2.FormulaParser.parse(formDmgCut.Value) ?? Sacrifice2.FormulaParser.parse("0");
            invasionHPCut = Sacrifice2.FormulaParser.parse(formHealthCut.Value) ?? Sacrifice2.FormulaParser.parse("0.0");
            invasionExpCut = Sacrifice2.FormulaParser.parse(formExperienceCut.Value) ?? Sacrifice2.FormulaParser.parse("0.0");
            invasionGoldCut = Sacrifice2.FormulaParser.parse(formGoldCut.Value) ?? Sacrifice2.FormulaParser.parse("0.0");
            invasionRandPerc = Sacrifice2.FormulaParser.parse(formRandAmt.Value) ?? Sacrifice2.FormulaParser.parse("0.0");
            invasionGivenRatio = Sacrifice2.FormulaParser.parse(formGivenRatio.Value) ?? Sacrifice2.FormulaParser.parse("0.0");
        }
        

        /// <summary>
        /// Reads bomb.cfg using the same bind, parse and constant-fallback steps. These formulas
        /// feed OnServerCharacterDeathBombs, ProcessBombQueue and SpawnBombs.
        /// </summary>
        private void BombConfig()
        {
            CustomConfigFile = new ConfigFile(Paths.ConfigPath + baseConfigPath + "bomb.cfg", true);
            UnityEngine.Debug.Log("Loading Bomb Artifact Config");
    

            ConfigEntry<string> formMaxBombs = CustomConfigFile.Bind("BombArtifact",
                "MaxBombsInQueue",
                "30",
                "A function for number of bombs. See the functionHelper for everything about functions.");

            ConfigEntry<string> formBombsPerRadius = CustomConfigFile.Bind("BombArtifact",
                "BombsPerRadius",
                "4",
                "A function for number of bombs per unit radius of enemy. See the functionHelper for everything about functions.");

            ConfigEntry<string> formBaseSpawnRadius = CustomConfigFile.Bind("BombArtifact",
                "BaseSpawnRadius",
                "3",
                "A function for the base radius to spawn bombs in. See the functionHelper for everything about functions.");

            ConfigEntry<string> formSpawnRadiusPerRadius = CustomConfigFile.Bind("BombArtifact",
                "SpawnRadiusIncreasePerRadius",
                "4",
                "A function for the radius increase per unit radius of enemy to spawn bombs in. See the functionHelper for everything about functions.");

            ConfigEntry<string> formDamageMult = CustomConfigFile.Bind("BombArtifact",
                "BombDamageMult",
                "1.5",
                "A function for the damage multiplier for the bomb BASED ON DAMAGE DEALT DURING KILLING BLOW, OVERKILL = BAD D:. See the functionHelper for everything about functions.");


            ConfigEntry<string> formBlastRadius = CustomConfigFile.Bind("BombArtifact",
                "BombBlastRadius",
                "7",
                "A function for the blast radius of the bombs. See the functionHelper for everything about functions.");

            ConfigEntry<string> formMaxDistance = CustomConfigFile.Bind("BombArtifact",
                "BombMaxDistance",
                "60",
                "A function for the maximum distance the bomb can travel before dying. See the functionHelper for everything about functions.");

            ConfigEntry<string> formFuseTime = CustomConfigFile.Bind("BombArtifact",
                "BombFuseTime",
                "8",
                "A function for the maximum time the bomb is alive before detonating. See the functionHelper for everything about functions.");



            BmaxBombs = Sacrifice2.FormulaParser.parse(formMaxBombs.Value) ?? Sacrifice2.FormulaParser.parse("30");
            BbombsPerRadius = Sacrifice2.FormulaParser.parse(formBombsPerRadius.Value) ?? Sacrifice2.FormulaParser.parse("4");
            BspawnRad = Sacrifice2.FormulaParser.parse(formBaseSpawnRadius.Value) ?? Sacrifice2.FormulaParser.parse("3");
            Bdmg = Sacrifice2.FormulaParser.parse(formDamageMult.Value) ?? Sacrifice2.FormulaParser.parse("1.5");
            BblastRadius = Sacrifice2.FormulaParser.parse(formBlastRadius.Value) ?? Sacrifice2.FormulaParser.parse("7");
            BspawnRadPerRad = Sacrifice2.FormulaParser.parse(formSpawnRadiusPerRadius.Value) ?? Sacrifice2.FormulaParser.parse("4");
            BmaxFall = Sacrifice2.FormulaParser.parse(formMaxDistance.Value) ?? Sacrifice2.FormulaParser.parse("60");
            Bfuse = Sacrifice2.FormulaParser.parse(formFuseTime.Value) ?? Sacrifice2.FormulaParser.parse("8");
        }

        /// <summary>
        /// Reads swarm.cfg for HandleMonsterSpawn. The constant fallbacks match the bound defaults.
        /// </summary>
        private void SwarmConfig()
        {

            CustomConfigFile = new ConfigFile(Paths.ConfigPath + baseConfigPath + "swarm.cfg", true);
            UnityEngine.Debug.Log("Loading Swarm Artifact Config");


            ConfigEntry<string> formSwarmAmount = CustomConfigFile.Bind("SwarmArtifact",
                "AmountToSpawn",
                "2",
                "A custom spawn function. See functionHelper for everything. s stands for stage number. The number of enemies to spawn for every 1 enemy spawned (including the original!).");
            ConfigEntry<string> formSwarmDmgCut = CustomConfigFile.Bind("SwarmArtifact",
                "DmgDec",
                "0",
                "A custom function. See functionHelper for everything. s stands for stage number. The number of damage boosts to give the enemies, sadly positives aren't implemented yet, as there isn't a 'cut damage' item yet.");
            ConfigEntry<string> formSwarmExpCut = CustomConfigFile.Bind("SwarmArtifact",
                "ExpDec",
                "1",
                "A custom function. See functionHelper for everything. s stands for stage number. Exp formula is E = original_exp * 2^(-f(x)), where f is your function. Note that this means you can increase it!");
            ConfigEntry<string> formSwarmGoldCut = CustomConfigFile.Bind("SwarmArtifact",
                "GoldDec",
                "1",
                "A custom function. See functionHelper for everything. s stands for stage number. Gold formula is G = original_gold * 2^(-f(x)), where f is your function. Note that this means you can increase it!");
            ConfigEntry<string> formSwarmHPCut = CustomConfigFile.Bind("SwarmArtifact",
                "HPDec",
                "1",
                "A custom function. See functionHelper for everything. s stands for stage number. The number of CutHP (or if negative, BoostHP) items to give the enemies.");



            SwarmAmt = Sacrifice2.FormulaParser.parse(formSwarmAmount.Value) ?? Sacrifice2.FormulaParser.parse("2");
            SwarmDmgCut = Sacrifice2.FormulaParser.parse(formSwarmDmgCut.Value) ?? Sacrifice2.FormulaParser.parse("0");
            SwarmExpCut = Sacrifice2.FormulaParser.parse(formSwarmExpCut.Value) ?? Sacrifice2.FormulaParser.parse("1");
            SwarmGoldCut = Sacrifice2.FormulaParser.parse(formSwarmGoldCut.Value) ?? Sacrifice2.FormulaParser.parse("1");
            SwarmHPCut = Sacrifice2.FormulaParser.parse(formSwarmHPCut.Value) ?? Sacrifice2.FormulaParser.parse("1");
        }

        /// <summary>
        /// Reads evolution.cfg for HandleSpawnNewItems and HandleMonsterTeamSpawn. MIAmount's
        /// fallback "n" makes the item target rise with stages cleared.
        /// </summary>
        private void EnemyAdvancementConfig()
        {
            CustomConfigFile = new ConfigFile(Paths.ConfigPath + baseConfigPath + "evolution.cfg", true);
            UnityEngine.Debug.Log("Loading Evolution Artifact Config");
       
            ConfigEntry<string> formNumberOfItems = CustomConfigFile.Bind("EvolutionArtifact",
                "NumberOfItems",
                "n",
                "A custom drop function. See functionHelper for everything. n stands for stage number.");

            ConfigEntry<string> formRan1 = CustomConfigFile.Bind("EvolutionArtifact",
                "Tier1Chance",
                "0.8",
                "A custom drop function. See functionHelper for everything. n stands for stage number. The weight to give to tier 1 items.");

            ConfigEntry<string> formRan2 = CustomConfigFile.Bind("EvolutionArtifact",
                "Tier2Chance",
                "0.2",
                "A custom drop function. See functionHelper for everything. n stands for stage number. The weight to give to tier 2 items.");

            ConfigEntry<string> formRan3 = CustomConfigFile.Bind("EnemyItemsArtifact",
                "Tier3Chance",
                "0.01",
                "A custom drop function. See functionHelper for everything. n stands for stage number. The weight to give to tier 3 items.");

            ConfigEntry<string> formRan4 = CustomConfigFile.Bind("EvolutionArtifact",
                "TierLChance",
                "0.001",
                "A custom drop function. See functionHelper for everything. n stands for stage number. The weight to give to lunar items.");

            ConfigEntry<string> formRan5 = CustomConfigFile.Bind("EvolutionArtifact",
                "TierMChance",
                "0.02",
                "A custom drop function. See functionHelper for everything. n stands for stage number. The weight to give multiple items (3), all items are available.");

            ConfigEntry<string> formRan6 = CustomConfigFile.Bind("EvolutionArtifact",
                "RollAmount",
                "3",
                "A custom drop function. See functionHelper for everything. n stands for stage number. The number of items to give when the multiple items is rolled.");


            MIAmount = Sacrifice2.FormulaParser.parse(formNumberOfItems.Value) ?? Sacrifice2.FormulaParser.parse("n");
            MIChance1 = Sacrifice2.FormulaParser.parse(formRan1.Value) ?? Sacrifice2.FormulaParser.parse("0.8");
            MIChance2 = Sacrifice2.FormulaParser.parse(formRan2.Value) ?? Sacrifice2.FormulaParser.parse("0.2");
            MIChance3 = Sacrifice2.FormulaParser.parse(formRan3.Value) ?? Sacrifice2.FormulaParser.parse("0.01");
            MIChanceL = Sacrifice2.FormulaParser.parse(formRan4.Value) ?? Sacrifice2.FormulaParser.parse("0.001");
            MIChanceA = Sacrifice2.FormulaParser.parse(formRan5.Value) ?? Sacrifice2.FormulaParser.parse("0.02");
            MIAnyNum = Sacrifice2.FormulaParser.parse(formRan6.Value) ?? Sacrifice2.FormulaParser.parse("3");
        }


        /// <summary>
        /// Reads two files: command.cfg for the armor formula, then sacrifice.cfg for the drop
        /// chance and tier weights. The tier formulas have no fallback here; CheckParser fills any
        /// that failed to parse. The drop-chance text goes to LoadSacrificeFormula, which has its
        /// own fallback.
        /// </summary>
        private void SacrificConfig()
        {
            CustomConfigFile = new ConfigFile(Paths.ConfigPath + baseConfigPath + "command.cfg", true);

            ConfigEntry<string> formArmorCommand = CustomConfigFile.Bind("Command",
                "ArmorAddAmount",
                "0",
                "A custom function to determine how much armor to add to a user when they are in the command menu. A value of 500 reduces 17 dmg to about 3. See functionHelper for everything.");

            damageReductionAmt = Sacrifice2.FormulaParser.parse(formArmorCommand.Value) ?? Sacrifice2.FormulaParser.parse("500");



            // CustomConfigFile is replaced here, so the command.cfg entry is read above, before
            // this line.
            CustomConfigFile = new ConfigFile(Paths.ConfigPath + baseConfigPath + "sacrifice.cfg", true);
            UnityEngine.Debug.Log("Loading Sacrifice Artifact Config");


            ConfigEntry<string> formDropChance = CustomConfigFile.Bind("Sacrifice",
                "DropChance",
                "b * LOG((x/cd) + 1)(2)",
                "A custom drop function. See functionHelper for everything. Special parameter: x (experience from enemy)");
            ConfigEntry<string> formRan1 = CustomConfigFile.Bind("Sacrifice",
                "Tier1Chance",
                "0.8",
                "Function for determining the drop chance for tier 1 drops. Only recalculated on level change! See functionHelper for more details.");

            ConfigEntry<string> formRan2 = CustomConfigFile.Bind("Sacrifice",
                "Tier2Chance",
                "0.2",
                "Function for determining the drop chance for tier 2 drops. Only recalculated on level change! See functionHelper for more details.");

            ConfigEntry<string> formRan3 = CustomConfigFile.Bind("Sacrifice",
                "Tier3Chance",
                "0.01",
                "Function for determining the drop chance for tier 3 drops. Only recalculated on level change! See functionHelper for more details.");

            ConfigEntry<string> formRan4 = CustomConfigFile.Bind("Sacrifice",
                "LunarChance",
                "0.001",
                "Function for determining the drop chance for lunar drops. Only recalculated on level change! See functionHelper for more details.");

            ConfigEntry<string> formRan5 = CustomConfigFile.Bind("Sacrifice",
                "EquipChance",
                "0.05",
                "Function for determining the drop chance for equipment drops. Only recalculated on level change! See functionHelper for more details.");

            ConfigEntry<string> formRan6 = CustomConfigFile.Bind("Sacrifice",
                "BossChance",
                "0.0",
                "Function for determining the drop chance for boss drops. Only recalculated on level change! See functionHelper for more details.");


            tier1 = Sacrifice2.FormulaParser.parse(formRan1.Value);
            tier2 = Sacrifice2.FormulaParser.parse(formRan2.Value);
            tier3 = Sacrifice2.FormulaParser.parse(formRan3.Value);
            lunar = Sacrifice2.FormulaParser.parse(formRan4.Value);
            equip = Sacrifice2.FormulaParser.parse(formRan5.Value);
            boss = Sacrifice2.FormulaParser.parse(formRan6.Value);
            LoadSacrificeFormula(formDropChance.Value);
        }
        /// <summary>
        /// Reads allies.cfg. Only goldTitanMultiSpawn gets a fallback here; the other ally formulas
        /// rely on CheckParser, which runs after this call.
        /// </summary>
        private void GenConfig()
        {
            CustomConfigFile = new ConfigFile(Paths.ConfigPath + baseConfigPath + "allies.cfg", true);
            UnityEngine.Debug.Log("Loading Allies Config");
            
            ConfigEntry<string> formRHP = CustomConfigFile.Bind("Allies",
                "BeetleHP",
                "30.0",
                "Function for determining the number of 'Boost HP' items to give to beetle allies. Only recalculated on beetle respawn! Special value: 'n': Number of beetle item. See functionHelper for more details.");

            ConfigEntry<string> formRDmg = CustomConfigFile.Bind("Allies",
                "BeetleDmg",
                "10.0",
                "Function for determining the number of 'Boost Damage' items to give to beetle allies. Only recalculated on beetle respawn! Special value: 'n': Number of beetle item. See functionHelper for more details.");

            ConfigEntry<string> formROth = CustomConfigFile.Bind("Allies",
                "BeetleOther",
                "0.0",
                "Function for determining the number of random items to give to beetle allies. Only recalculated on beetle respawn! Special value: 'n': Number of beetle item. See functionHelper for more details.");

            ConfigEntry<string> formGHP = CustomConfigFile.Bind("Allies",
                "GoldHP",
                "(((1.0 + (d / 2)) * n) - 1) * 10.0",
                "Function for determining the number of 'Boost HP' items to give to teleporter allies. Special value: 'n': Number of golden item. See functionHelper for more details.");

            ConfigEntry<string> formGDmg = CustomConfigFile.Bind("Allies",
                "GoldDMG",
                "10.0 * (((1.0 + (d/8.0)) * (n ^ 0.5)) - 1)",
                "Function for determining the number of 'Boost Damage' items to give to teleporter allies. Special value: 'n': Number of golden item. See functionHelper for more details.");

            ConfigEntry<string> formGOth = CustomConfigFile.Bind("Allies",
                "GoldOther",
                "0.0",
                "Function for determining the number of random items to give to teleporter allies. Special value: 'n': Number of golden item. See functionHelper for more details.");
            ConfigEntry<string> formGSwarm = CustomConfigFile.Bind("Allies",
                "GoldSwarm",
                "1.0",
                "Function for determining the number of teleporter allies to spawn. Special value: 'n': Number of golden item. See functionHelper for more details.");

            beetleHP = Sacrifice2.FormulaParser.parse(formRHP.Value);
            beetleDmg = Sacrifice2.FormulaParser.parse(formRDmg.Value);
            beetleOther = Sacrifice2.FormulaParser.parse(formROth.Value);
            goldTitanHP = Sacrifice2.FormulaParser.parse(formGHP.Value);
            goldTitanDmg = Sacrifice2.FormulaParser.parse(formGDmg.Value);
            goldTitanOther = Sacrifice2.FormulaParser.parse(formGOth.Value);
            goldTitanMultiSpawn = Sacrifice2.FormulaParser.parse(formGSwarm.Value) ?? Sacrifice2.FormulaParser.parse("1.0");

        }

        /// <summary>
        /// Order matters: every config-reading call must finish before CheckParser, which only
        /// replaces formulas that are still null. Awake and each Sacrifice artifact load both call
        /// this, so the formulas are rebuilt from the files each time.
        /// </summary>
        private void LoadConfig() {
            InvasionConfig();
            BombConfig();
            SwarmConfig();
            SacrificConfig();
            GenConfig();
            EnemyAdvancementConfig();

            ConfigSpawn.LoadResourceConfig();

            CheckParser();

            
        }

        /// <summary>
        /// Writes functionHelper.cfg, a reference page of formula syntax. The bound entries are not
        /// stored, so nothing reads them back.
        /// </summary>
        private void FunctionHelperConfig()
        {
            CustomConfigFile = new ConfigFile(Paths.ConfigPath + baseConfigPath + "functionHelper.cfg", true);
            CustomConfigFile.Bind("Help",
                "ExampleConstant",
                "2.01235",
                "This is to help you understand the possiblities with the functional inputs. ***THIS FILE IS NOT USED IN THE CODE, PURELY FOR YOUR BENEFIT!*** \nFirst we have constants:");
            CustomConfigFile.Bind("Help",
                "ExampleNegConstant",
                "0.0 - 2.01235",
                "If you want to negate a value, you must be explicit with the minus operator (so negative x is 0 - x)");

            CustomConfigFile.Bind("Help",
                "ExampleVariable",
                "b + t - cd / (l + 1)",
                "Variables are injected when the function is called, avaiable variables are listed below.");

            CustomConfigFile.Bind("Help",
                "ExampleMultiplication",
                "b * cd * t * l * 1.0",
                "Multiplication is explicit, any characters next to each other is assumed to be a single variable, not the multiplication of two.");

            CustomConfigFile.Bind("Help",
                "ExampleFunctions",
                "FLOOR(cd) * CeIl(l + 0.5) * RAND(0)(1) + aBs(5.5)",
                "Functions are not case sensitive, however functions with multiple inputs are different, see below for both functions and the way to use em.");

            CustomConfigFile.Bind("Help",
                "ExampleMultipleArgs",
                "Log(0.5) + Log(0.5)(3) + Log(0.5)(5)",
                "Functions (like log and ran) that take in 1 or 2 arguments require a special syntax, namely since comma's don't exist in the language,\n \t we use neighboring (). If you are familiar with programming, this is when a function is returned originally and then immediately evaluated with the second argument.");

            CustomConfigFile.Bind("Help",
                "ExampleParenth",
                "(0.5 ) + (0.6+0.7) + (4.5+(4.6+4.7+(4.8)/(0.0-9.3)))",
                "() can be used to isolate expressions and to group operations. They can be nested.");



            CustomConfigFile.Bind("Functions",
                "Plus_Minus_Mult_Div",
                "1 + 2 - 3 * 4 / 5",
                "*shrug*, PEMDAS operates here, so division and multiplication happen first, then subtraction and addition (which are either order).");

            CustomConfigFile.Bind("Functions",
                "Pow",
                "5 ^ 7 + 4",
                "PEMDAS, so exponents happen first. (5^7) + 4 = large + 4");

            CustomConfigFile.Bind("Functions",
                "Round_Floor_Ceil_Abs_Neg_EXP",
                "Round(Floor(Ceil(Abs(Neg(EXP(t))))))",
                "Round rounds to nearest int, floor floors to the largest int <= arg, ceil ceils to the smallest int >= arg,\nAbsolute returns the positive form of the argument, neg simply returns 0 - arg, EXP returns e^arg, where e is approximately 2.7. All take 1 argument");

            CustomConfigFile.Bind("Functions",
                "Max_min_rand",
                "Max(5)(Min(10)(RAND(0)(20)))",
                "Max returns the largest argument, min returns the smallest argument, and rand returns a random number between the arguments (inclusive) [It is random each time it is called, unlike the variable r].\nEach requires two arguments.");

            CustomConfigFile.Bind("Functions",
                "Log",
                "Log(0.5) + Log(2)(3)",
                "Log with one argument returns the natural log of the value, log of two arguments takes the log of the first value with the base of the second value.");


            CustomConfigFile.Bind("Variables",
                "Time",
                "t",
                "This is the time, in seconds, of the current run, unknown if this is real time (including time spent in bazaars) or not.");

            CustomConfigFile.Bind("Variables",
                "Default_Value",
                "b",
                "The default value associated with the function (assuming it was a constant before hand). If it was a function beforehand then it will be 0. Why this ain't a d don't ask me.");

            CustomConfigFile.Bind("Variables",
                "Difficulty_Coefficient",
                "d",
                "A value that measures the overall difficulty of the run, NOT the difficulty choosen for the run.");

            CustomConfigFile.Bind("Variables",
                "Compensated_Difficulty_Coefficient",
                "cd",
                "A value that measures the overall difficulty of the run, NOT the difficulty choosen for the run. Yeah I don't know what the difference is either.");

            CustomConfigFile.Bind("Variables",
                "Player_Count",
                "pc",
                "The number of players in the match. If you couldn't tell I might just be guessing the actual value based on the variable name :D");

            CustomConfigFile.Bind("Variables",
                "Fixed_Time",
                "ft",
                "Yeah this is the fixed time...see unity for difference between time and fixed time.");

            CustomConfigFile.Bind("Variables",
                "Luck",
                "l",
                "The total amount of clovers on the player's team of CONNECTED and ALIVE players.");

            CustomConfigFile.Bind("Variables",
                "Stage_Count",
                "s",
                "The number of stages cleared.");

            CustomConfigFile.Bind("Variables",
                "Random_value",
                "r",
                "Literally a randomly determined value from 0 to 1. This random value might be used for a batch of evaluations, but guarenteed to be different between two different events! ...sorry");

        }

        public Dictionary<String, HashSet<String>> DD = new Dictionary<String, HashSet<String>>();

        public readonly String baseConfigPath = @"\RoROverhaul\lansazo.sacrificeart.";

        /// <summary>
        /// Builds a new dictionary on every call. It holds b = 0, the run's difficulty
        /// coefficients, player count, time, fixed time, team clover count, stages cleared and r.
        /// Without a run it returns zeros with r = 0.5 and no ft entry.
        /// </summary>
        public static Dictionary<String, float> getDictionary()
        {
            Dictionary<String, float> dict = new Dictionary<String, float>();
            dict.Add("b", 0);
            if (!Run.instance)
            {
                dict.Add("cd", 0);
                dict.Add("d", 0);
                dict.Add("pc", 0);
                dict.Add("t", 0);
                dict.Add("l", 0);
                dict.Add("s", 0);
                dict.Add("r", 0.5f);
                return dict;
            }

            dict.Add("cd", Run.instance.compensatedDifficultyCoefficient);
            dict.Add("d", Run.instance.difficultyCoefficient);
            dict.Add("pc", Run.instance.participatingPlayerCount);
            dict.Add("t", Run.instance.time);
            dict.Add("ft", Run.instance.fixedTime);
            dict.Add("l", Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.Clover, true, true));
            dict.Add("s", Run.instance.stageClearCount);
            // Drawing r takes a value from the run's spawnRng, so every call here advances that
            // generator and shifts its later outputs.
            dict.Add("r", Run.instance.spawnRng.nextNormalizedFloat);
            return dict;
        }

        /// <summary>
        /// Replaces any formula left null by a failed parse with a constant default. Only the
        /// sacrifice, beetle and gold titan formulas are covered here; the others get fallbacks
        /// where they are parsed.
        /// </summary>
        private void CheckParser()
        {
            tier1 = tier1 ?? Sacrifice2.FormulaParser.parse("0.8");
            tier2 = tier2 ?? Sacrifice2.FormulaParser.parse("0.2");
            tier3 = tier3 ?? Sacrifice2.FormulaParser.parse("0.01");
            equip = equip ?? Sacrifice2.FormulaParser.parse("0.05");
            lunar = lunar ?? Sacrifice2.FormulaParser.parse("0.001");
            boss = boss ?? Sacrifice2.FormulaParser.parse("0.0");
            /*End sacrifice*/

            /*Begin beetle stuff*/
            beetleHP = beetleHP ?? Sacrifice2.FormulaParser.parse("30.0");
            beetleDmg = beetleDmg ?? Sacrifice2.FormulaParser.parse("10.0");
            beetleOther = beetleOther ?? Sacrifice2.FormulaParser.parse("0.0");
            /*End beetle stuff*/

            /*Begin gold titan stuff*/
            goldTitanHP = goldTitanHP ?? Sacrifice2.FormulaParser.parse("30.0");
            goldTitanDmg = goldTitanDmg ?? Sacrifice2.FormulaParser.parse("10.0");
            goldTitanOther = goldTitanOther ?? Sacrifice2.FormulaParser.parse("0.0");
            /*End gold titan stuff*/

        }

        /// <summary>
        /// Parses the drop-chance text, falling back to b * log2(x/cd + 1), and stores a closure
        /// that evaluates it per death. x is the victim's expReward, or 1 when there is no
        /// DeathRewards, and b is 5. With x = 20 and cd = 1, the default gives 5 * log2(21) ≈
        /// 21.96.
        /// </summary>
        private void LoadSacrificeFormula(String form)
        {
            var calc = Sacrifice2.FormulaParser.parse(form) ?? Sacrifice2.FormulaParser.parse("b *log((x/cd)+1)(2)");
            calculationFunc = (hc) => {
              
                Dictionary<String, float> dict = getDictionary();

                DeathRewards dr = hc.gameObject.GetComponent<DeathRewards>();
                if (dr)
                {
                    dict.Add("x", dr.expReward);
                }
                else
                {
                    dict.Add("x", 1.0f);
                }
                dict["b"] = 5.0f;

                var val = calc.Evaluate(dict);
                UnityEngine.Debug.Log("Custom sacrifice chance: " + val.ToString());
                // NaN can come from formulas such as the log of a negative number. Returning 0
                // turns that into a zero chance.
                if (float.IsNaN(val))
                {
                    return 0.0f;
                }
                

                return val;
            };
        }

        /// <summary>
        /// Startup order: the help file and ConfigSpawn, then the static instance, hooks, item
        /// registration, reflection lookups, drop table and Harmony patches, and finally LoadConfig
        /// and the teleporter event.
        /// </summary>
        private void Awake()
        {
            bombPrefab = Resources.Load<GameObject>("Prefabs/NetworkedObjects/SpiteBomb");

            FunctionHelperConfig();
            ConfigSpawn.Init();

            instance = this;
            // Wraps RecalculateStats so the cut-damage and command-armor adjustments run after the
            // game's own calculation.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) => CharacterBody_RecalculateStats(orig, self);
            SceneDirector.onPostPopulateSceneServer += ConfigSpawn.SceneSpawnPointsSet;

            /*
                * Item setup
                */

            this.CutDamage = ItemAPI.Add(new CustomItem(new ItemDef
            {
                name = "DamageCut",
                canRemove = false,
                hidden = true,
                unlockableName = "DamageCutNotUnlockable",
                pickupIconPath = "",
                loreToken = "",
                tags = new[] { ItemTag.Damage },
                pickupToken = "",
                nameToken = "",
                pickupModelPath = "",
                tier = ItemTier.NoTier,
                descriptionToken = ""
            }, new ItemDisplayRule[] { }));

            // Like DamageCut above, this item is hidden, cannot be removed and has no tier. The
            // code refers to it only by the returned index.
            this.commandResist = ItemAPI.Add(new CustomItem(new ItemDef
            {
                name = "CommandResist",
                canRemove = false,
                hidden = true,
                unlockableName = "CommandResistNotUnlockable",
                pickupIconPath = "",
                loreToken = "",
                tags = new[] { ItemTag.Utility },
                pickupToken = "",
                nameToken = "",
                pickupModelPath = "",
                tier = ItemTier.NoTier,
                descriptionToken = ""
            }, new ItemDisplayRule[] { }));

            // Run_Start resets the invasion timers at the start of each run.
            On.RoR2.Run.Start += Run_Start;

            // The true arguments make GetType throw if the type is missing and ignore case in the
            // lookup. The '+' separates a nested type from its declaring type.
            this.TeleporterCharging = System.Type.GetType("RoR2.TeleporterInteraction+ChargingState, Assembly-CSharp", true, true);
            this.DirectorMoneyWave = System.Type.GetType("RoR2.CombatDirector+DirectorMoneyWave, Assembly-CSharp", true, true);
            MethodInfo trySpawnTitanGold = this.TeleporterCharging.GetMethod("TrySpawnTitanGoldServer", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.NonPublic);
            if (trySpawnTitanGold == null)
            {
                UnityEngine.Debug.LogWarning("Could not find orignal method!!!");
            }
            // Patch_03's Prefix and Postfix are looked up as static non-public methods. A missing
            // one is only logged, and the result is still passed to Harmony below.
            MethodInfo titanGoldPrefix = typeof(Patch_03).GetMethod("Prefix", BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo titanGoldPostfix = typeof(Patch_03).GetMethod("Postfix", BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.NonPublic);
            if (titanGoldPrefix == null)
            {
                UnityEngine.Debug.LogWarning("Pre not found!");
            }
            if (titanGoldPostfix == null)
            {
                UnityEngine.Debug.LogWarning("Post not found!");
            }

            commandCubePrefab = Resources.Load<GameObject>("Prefabs/NetworkedObjects/CommandCube");
            BasicPickupDropTable sacrificeDropTable = (BasicPickupDropTable)Resources.Load<PickupDropTable>("DropTables/dtSacrificeArtifact");
            this.dropTable = ScriptableObject.CreateInstance<CustomizedPickupDropTable>();
            this.dropTable.Set(sacrificeDropTable);
            // The weighted selection is rebuilt at every run start.
            // OnServerStageBeginSacrificeCompute also rebuilds it each stage while the Sacrifice
            // handlers are subscribed.
            Run.onRunStartGlobal += this.dropTable.OGenerateWeightedSelection;
            Stage.onServerStageBegin += this.OnServerStageBegin;

            var harmony = new Harmony("com.lansazo.plugins.sacrificeart");

            harmony.Patch(trySpawnTitanGold,
                new HarmonyMethod(titanGoldPrefix),
                new HarmonyMethod(titanGoldPostfix));
            // PatchAll applies any attribute-declared Harmony patches in this assembly, in
            // addition to the manual patch above.
            harmony.PatchAll();

            // Config is read at startup, so the formulas exist before any artifact handler loads.
            LoadConfig();

            TeleporterInteraction.onTeleporterChargedGlobal += TeleporterInteraction_onTeleporterChargedGlobal;
        }

        /// <summary>
        /// Calls the original Start first, then marks the invasion schedule as unset with the -1000
        /// sentinel. HandleDopplegangerFU schedules the first invasion once the stopwatch reaches 1
        /// second.
        /// </summary>
        private void Run_Start(On.RoR2.Run.orig_Start orig, Run self)
        {
            orig.Invoke(self);
            this.lastInvasionTime = self.GetRunStopwatch();
            this.nextInvasionTime = -1000;
        }

        /// <summary>
        /// Post-processes stats after the original method. Damage is divided by 2^(DamageCut
        /// stacks). When a CommandResist stack exists, armor gains the damageReductionAmt value and
        /// one stack is consumed. With 2 DamageCut stacks, a damage of 12 becomes 3. Both values
        /// are read and written through property helpers.
        /// </summary>
        private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig.Invoke(self);
            float damage = self.GetPropertyValue<float>("damage");
            if (self.inventory && self.inventory.GetItemCount(CutDamage) > 0)
            {
                damage = damage / Mathf.Pow(2, self.inventory.GetItemCount(CutDamage));
            }
            self.SetPropertyValue<float>("damage", damage);

            float armor = self.GetPropertyValue<float>("armor");

            if (self.inventory && self.inventory.GetItemCount(commandResist) > 0)
            {
                sceneVariables["b"] = 0.0f;
                armor += damageReductionAmt.Evaluate(sceneVariables);
                // One stack is removed per boosted recalculation, so the armor bonus applies only
                // while stacks remain.
                self.inventory.RemoveItem(commandResist, 1);
            }
            self.SetPropertyValue<float>("armor", armor);
        }

        /// <summary>
        /// When any teleporter finishes charging, every master in titanGoldBossMasters is killed
        /// outright and the list is emptied.
        /// </summary>
        private void TeleporterInteraction_onTeleporterChargedGlobal(TeleporterInteraction obj)
        {
            foreach (CharacterMaster chr in titanGoldBossMasters)
            {
                chr?.TrueKill();
            }

            titanGoldBossMasters.Clear();
        }

        public List<CharacterMaster> titanGoldBossMasters = new List<CharacterMaster>();

        /// <summary>
        /// Pending bombs queued by OnServerCharacterDeathBombs. ProcessBombQueue takes one per
        /// call, so the bombs from many deaths are spread over many calls.
        /// </summary>
        public Queue<BombRequest> bombRequests = new Queue<BombRequest>();
        public GameObject bombPrefab;
        /// <summary>
        /// Instantiates one bomb for a request whose ground height ProcessBombQueue has found. The
        /// start point is lifted to at least 4 above the ground, so groundY 10 and spawn y 12
        /// becomes 14. The bounce point is the request's raycast origin dropped to ground level.
        /// </summary>
        public void SpawnBombs(BombRequest bombRequest, float groundY)
        {
            Vector3 spawnPosition = bombRequest.spawnPosition;
            if (spawnPosition.y < groundY + 4.0f)
            {
                spawnPosition.y = groundY + 4.0f;
            }
            Vector3 bouncePosition = bombRequest.raycastOrigin;
            bouncePosition.y = groundY;

            Dictionary<String, float> dict = getDictionary();

            GameObject bombGameObject = UnityEngine.Object.Instantiate<GameObject>(bombPrefab, spawnPosition, UnityEngine.Random.rotation);
            SpiteBombController spiteBomb = bombGameObject.GetComponent<SpiteBombController>();

            DelayBlast delayBlast = spiteBomb.delayBlast;
            TeamFilter teamFilter = bombGameObject.GetComponent<TeamFilter>();
            spiteBomb.bouncePosition = bouncePosition;
            // initialVelocityY is the random 5 to 25 value chosen when the request was queued.
            spiteBomb.initialVelocityY = bombRequest.velocityY;
           
         
            delayBlast.position = spawnPosition;
            delayBlast.baseDamage = bombRequest.bombBaseDamage;
            delayBlast.baseForce = 2300f;
            delayBlast.attacker = bombRequest.attacker;

            // Blast radius and fuse use b = 7 and b = 8, their config defaults. Both read the same
            // dictionary, so they share one r.
            dict["b"] = 7f;
            delayBlast.radius = BblastRadius.Evaluate(dict);
            delayBlast.crit = false;
            delayBlast.procCoefficient = 0.75f;
            dict["b"] = 8f;
            delayBlast.maxTimer = Bfuse.Evaluate(dict);
            delayBlast.timerStagger = 0f;
            delayBlast.falloffModel = BlastAttack.FalloffModel.None;
            teamFilter.teamIndex = bombRequest.teamIndex;
            // All settings are applied before NetworkServer.Spawn, so the bomb is spawned with
            // them already in place.
            NetworkServer.Spawn(bombGameObject);
        }

        /// <summary>
        /// Handles at most one request per call. The ray starts 8 above the raycast origin and
        /// reaches 8 + BmaxFall, so it searches down to BmaxFall below that origin (60 by default).
        /// Only world geometry counts. If nothing is hit, the dequeued request is dropped without a
        /// bomb.
        /// </summary>
        public void ProcessBombQueue()
        {
            if (bombRequests.Count > 0)
            {
                Dictionary<String, float> dict = getDictionary();

                BombRequest bombRequest = bombRequests.Dequeue();
                Ray ray = new Ray(bombRequest.raycastOrigin + new Vector3(0, 8, 0), Vector3.down);
                dict["b"] = 60f;
                float dist = 8f + BmaxFall.Evaluate(dict);
                int layerIndex = LayerIndex.world.mask;
                if (Physics.Raycast(ray, out RaycastHit raycastHit, dist, layerIndex, QueryTriggerInteraction.Ignore))
                {
                    SpawnBombs(bombRequest, raycastHit.point.y);
                }

            }
        }

        /// <summary>
        /// Queues bombs when a monster-team character dies. The count is min(round(max(0,
        /// BmaxBombs)), ceil(bestFitRadius * BbombsPerRadius)). With the defaults and a radius of
        /// 1.2, that is min(30, ceil(4.8)) = 5.
        /// </summary>
        public void OnServerCharacterDeathBombs(DamageReport dr)
        {
            if (dr.victimTeamIndex != TeamIndex.Monster)
            {
                return;
            }

                CharacterBody victimBody = dr.victimBody;
                Vector3 corePos = victimBody.corePosition;

                Dictionary<String, float> dict = getDictionary();
                dict["b"] = 30f;
                int numBombs = Mathf.RoundToInt(Mathf.Max(0f, BmaxBombs.Evaluate(dict))); //30
               
                dict["b"] = 4f;
                float numExtraBombsPerRadius = BbombsPerRadius.Evaluate(dict); //4
                int spawnNum = Mathf.Min(numBombs, Mathf.CeilToInt(victimBody.bestFitRadius * numExtraBombsPerRadius));
                for (int i = 0; i < spawnNum; i++)
                {
                    // The spread formulas are re-evaluated for each bomb. The dictionary's r stays
                    // the same within one death, so only a RAND call in a formula can make them
                    // differ.
                    dict["b"] = 3f;
                    float baseRadius = BspawnRad.Evaluate(dict); //3
                    dict["b"] = 4f;
                    float radiusPerRadius = BspawnRadPerRad.Evaluate(dict); //4


                    // Each bomb's landing target is a random point within radius base +
                    // bestFitRadius * perRadius of the core, 3 + 1.2 * 4 = 7.8 with the defaults.
                    // Every bomb starts from the core itself.
                    Vector3 insideSphere = UnityEngine.Random.insideUnitSphere * (baseRadius + victimBody.bestFitRadius * radiusPerRadius);

                    // Bomb damage is the victim body's own damage stat times Bdmg (default 1.5).
                    // The victim is recorded as the attacker, on its own team.
                    dict["b"] = 1.5f;
                   
                    BombRequest item = new BombRequest
                    {
                        spawnPosition = corePos,
                        raycastOrigin = corePos + insideSphere,
                        bombBaseDamage = victimBody.damage * Bdmg.Evaluate(dict),
                        attacker = victimBody.gameObject,
                        teamIndex = dr.victimTeamIndex,
                        velocityY = UnityEngine.Random.Range(5.0f, 25.0f)
                    };
                    bombRequests.Enqueue(item);
                }
            }

        /// <summary>
        /// Adjusts a doppelganger master. It removes one ArtifactKey, swaps a share of the item
        /// units for random items, and adds or removes items by a percentage. It then applies
        /// damage and HP cut or boost items and scales the body's death rewards.
        /// </summary>
        public void CreateDoppelganger(CharacterMaster chr)
        {
            if (!chr || chr?.inventory == null)
            {
                return;
            }
            chr.inventory.RemoveItem(ItemIndex.ArtifactKey, 1);

            // itemStacks is the inventory's per-item count array, read by reflection. Its sum is
            // the total number of item units.
            int[] itemStacks = chr.inventory.GetFieldValue<int[]>("itemStacks");

            int sum = itemStacks.Sum();
            Dictionary<String, float> dict = getDictionary();
            if (sum != 0)
            {
                dict["b"] = 0.0f;
                // RandomizedAmount is a percent, clamped to 0..100, of the unit total. With sum 10
                // and a result of 30, percent = 3 and count = 3.
                var percent = sum * Mathf.Min(1f, Mathf.Max(0f, invasionRandPerc.Evaluate(dict) / 100f));
                var count = Mathf.FloorToInt(percent);

                if (count > 0 && count != sum)
                {

                    // Reservoir sampling picks count distinct unit positions in [0, sum) with
                    // equal chance. It starts with positions 0..count-1, then each later position
                    // i replaces a random slot when j < count.
                    int[] indicesToRemove = new int[count];
                    for (int i = 0; i < count; i++)
                    {
                        indicesToRemove[i] = i;
                    }
                    System.Random rnd = new System.Random();
                    for (int i = count; i < sum; i++)
                    {
                        int j = rnd.Next(0, i + 1); // 0 <= j <= i
                        if (j < count)
                        {
                            indicesToRemove[j] = i;
                        }
                    }
                    // The sorted positions are mapped to items by walking the cumulative stack
                    // counts. With stacks 2, 0, 3 (sum 5), positions 0-1 belong to the first item
                    // and 2-4 to the third, so positions 1 and 3 remove one of each.
                    Array.Sort(indicesToRemove);
                    var unitsSoFar = 0;
                    var removed = 0;
                    foreach (var item in ItemCatalog.allItems)
                    {
                        unitsSoFar += itemStacks[(int)item];
                        while (removed < count && indicesToRemove[removed] < unitsSoFar)
                        {
                            chr.inventory.RemoveItem(item, 1);
                            removed++;
                        }
                    }
                }
                else if (count == sum)
                {
                    foreach (var item in ItemCatalog.allItems)
                    {
                        chr.inventory.RemoveItem(item, chr.inventory.GetItemCount(item));
                    }
                }

                // The removed units are replaced by the same number of random items; a count of 0
                // gives none.
                chr.inventory.GiveRandomItems(count);

                dict["b"] = 0.0f;

                // ItemGivenPercentChange scales the original total. Sum 4 with -50 gives -2, which
                // removes 2 sampled units; sum 3 with 100 gives 3 random items.
                var percent2 = (sum / 100f) * invasionGivenRatio.Evaluate(dict);
                if (percent2 < 0f)
                {
                    // Removal is capped at sum. It uses the same reservoir sampling and maps the
                    // samples through itemStacks in the same cumulative walk as above.
                    count = Mathf.FloorToInt(Mathf.Clamp(-percent2, 0f, sum));


                    int[] indicesToRemove = new int[count];
                    for (int i = 0; i < count; i++)
                    {
                        indicesToRemove[i] = i;
                    }
                    System.Random rnd = new System.Random();
                    for (int i = count; i < sum; i++)
                    {
                        int j = rnd.Next(0, i + 1); // 0 <= j <= i
                        if (j < count)
                        {
                            indicesToRemove[j] = i;
                        }
                    }
                    Array.Sort(indicesToRemove);
                    var unitsSoFar = 0;
                    var removed = 0;
                    foreach (var item in ItemCatalog.allItems)
                    {
                        unitsSoFar += itemStacks[(int)item];
                        while (removed < count && indicesToRemove[removed] < unitsSoFar)
                        {
                            chr.inventory.RemoveItem(item, 1);
                            removed++;
                        }
                    }
                    

                }
                else
                {
                    chr.inventory.GiveRandomItems(Mathf.RoundToInt(percent2));
                }

            }

            // The cut counts follow the opposite sign rule from HandleMonsterSpawn. Only positive
            // values give CutDamage or CutHp. Zero or negative values give the Boost item with the
            // sign flipped, and zero gives 0 stacks.
            dict["b"] = 0.0f;
            int dmgCutCount = Mathf.RoundToInt(invasionDmgCut.Evaluate(dict));

            dict["b"] = 0.0f;
            int hpCutCount = Mathf.RoundToInt(invasionHPCut.Evaluate(dict));
            if (dmgCutCount > 0)
                chr.inventory.GiveItem(CutDamage, dmgCutCount);
            else
                chr.inventory.GiveItem(ItemIndex.BoostDamage, -dmgCutCount);

            if (hpCutCount > 0)
                chr.inventory.GiveItem(ItemIndex.CutHp, hpCutCount);
            else
                chr.inventory.GiveItem(ItemIndex.BoostHp, -hpCutCount);

            // Rewards are scaled by 2^(-f), as for swarm spawns, so a result of -1 doubles them.
            // Scaling is skipped when the master has no body.
            DeathRewards deathReward = chr.GetBodyObject()?.GetComponent<DeathRewards>();

            dict["b"] = 0.0f;
            float expCutCount = invasionExpCut.Evaluate(dict);

            float goldCutCount = invasionGoldCut.Evaluate(dict);
            if (deathReward)
            {
                deathReward.expReward = (uint)Mathf.Floor(deathReward.expReward * Mathf.Pow(2, -expCutCount));
                deathReward.goldReward = (uint)Mathf.Floor(deathReward.goldReward * Mathf.Pow(2, -goldCutCount));
            }
        }

        /// <summary>
        /// Invasion timer, checked against the run stopwatch. On the first call at 1 s or later
        /// with no schedule, it sets the next invasion and returns. Later, once the stopwatch
        /// passes nextInvasionTime, it always schedules the next invasion. It performs invasions
        /// only when the shadow clone artifact is enabled.
        /// </summary>
        public void HandleDopplegangerFU()
        {

            float val = Run.instance.GetRunStopwatch();
            if (nextInvasionTime < -100f && val >= 1)
            {
                Dictionary<String, float> dict = getDictionary();
                dict["b"] = 600.0f - val;
                // b = 600 - val makes a formula of just "b" land the first invasion at 600 s. With
                // val 1.5, the default 600 gives 601.5, while "b" gives 1.5 + 598.5 = 600. The
                // delay is never below 1.
                this.nextInvasionTime = val + Mathf.Max(1f, invasionDelta.Evaluate(dict));
                this.lastInvasionTime = val;
            }
            else
            {
                if (nextInvasionTime >= -100 && val >= nextInvasionTime)
                {
                    Dictionary<String, float> dict = getDictionary();
                    lastInvasionTime = val;
                    dict["b"] = 600.0f;
                    this.nextInvasionTime = lastInvasionTime + Mathf.Max(1, invasionDelta.Evaluate(dict));
                    if (RunArtifactManager.instance.IsArtifactEnabled(RoR2.RoR2Content.Artifacts.shadowCloneArtifactDef))
                    {
                        dict["b"] = 1.0f;
                        // The invasion count is round(invasionAmt) with b = 1, capped at 100; zero
                        // or negative runs none. Each invasion gets a new Xoroshiro128Plus seeded
                        // from the truncated stopwatch value, so every invasion in one batch uses
                        // the same seed.
                        var numberOfClowns = Mathf.Min(100, Mathf.RoundToInt(invasionAmt.Evaluate(dict)));
                        for (int i = 0; i < numberOfClowns; i++)
                        {
                            DoppelgangerInvasionManager.PerformInvasion(new Xoroshiro128Plus((ulong) (long) val));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-entry guard for HandleMonsterSpawn. It is true only while an extra swarm spawn is
        /// being requested.
        /// </summary>
        bool inSpawn = false;
    }
}
