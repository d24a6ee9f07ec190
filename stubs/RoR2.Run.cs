// Stand-in for the game (RoR2, RoR2.Artifacts), not the game: the run and its clock, stages, the
// artifacts and their switch, invasions, the teleporter's charge, and the assets that
// Resources.Load finds. The artifacts' own effects are left to the plugin that replaces them.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Artifacts;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// The run: its seed comes from UnityEngine.Random, its start runs through the On.RoR2.Run.Start
    /// hooks, and each FixedUpdate advances its clocks by Time.fixedDeltaTime.
    /// </summary>
    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public ulong seed;
        public Xoroshiro128Plus treasureRng, spawnRng;
        /// <summary>
        /// Neither coefficient changes here unless a caller sets it, so both stay at 1 by default;
        /// the game recomputes the difficulty coefficient as run time passes.
        /// </summary>
        public float difficultyCoefficient = 1f, compensatedDifficultyCoefficient = 1f;
        public float time, fixedTime;
        public int stageClearCount;
        private float runStopwatch;

        public List<PickupIndex> availableTier1DropList = new List<PickupIndex>(), availableTier2DropList = new List<PickupIndex>(), availableTier3DropList = new List<PickupIndex>();
        public List<PickupIndex> availableLunarDropList = new List<PickupIndex>(), availableBossDropList = new List<PickupIndex>(), availableEquipmentDropList = new List<PickupIndex>();

        public static event Action<Run> onRunStartGlobal;

        public int participatingPlayerCount => PlayerCharacterMasterController.instances.Count;

        private void OnEnable() => instance = this;

        private void OnDisable() => instance = instance == this ? null : instance;

        private void Start() => On.RoR2.Run.Invoke(this, run => run.StartRun());

        private void StartRun()
        {
            seed = (ulong)UnityEngine.Random.Range(0f, 1E+09f);
            Xoroshiro128Plus runRng = new Xoroshiro128Plus(seed);
            treasureRng = new Xoroshiro128Plus(runRng.nextUlong);
            spawnRng = new Xoroshiro128Plus(runRng.nextUlong);
            List<PickupIndex>[] lists = { availableTier1DropList, availableTier2DropList, availableTier3DropList, availableLunarDropList, availableBossDropList };
            foreach (ItemIndex item in ItemCatalog.allItems)
            {
                ItemTier tier = ItemCatalog.GetItemDef(item).tier;
                if (tier != ItemTier.NoTier)
                {
                    lists[(int)tier].Add(PickupCatalog.FindPickupIndex(item));
                }
            }
            availableEquipmentDropList.Add(PickupCatalog.FindPickupIndex(EquipmentIndex.CommandMissile));
            PickupDropTable.RunStarted(this);
            onRunStartGlobal?.Invoke(this);
        }

        public void FixedUpdate()
        {
            time += Time.fixedDeltaTime;
            fixedTime += Time.fixedDeltaTime;
            // The run stopwatch advances on every fixed step and is never paused here, unlike the
            // game, which can pause it.
            runStopwatch += Time.fixedDeltaTime;
        }

        public float GetRunStopwatch() => runStopwatch;

        public int GetDifficultyScaledCost(int baseCost) => (int)(baseCost * Mathf.Pow(difficultyCoefficient, 1.25f));
    }

    public class Stage : MonoBehaviour
    {
        public static event Action<Stage> onServerStageBegin;

        private void Start()
        {
            if (NetworkServer.active)
            {
                onServerStageBegin?.Invoke(this);
            }
        }
    }

    public class ArtifactDef : ScriptableObject
    {
    }

    public static class RoR2Content
    {
        public static class Artifacts
        {
            public static readonly ArtifactDef commandArtifactDef = new ArtifactDef { name = "Command" };
            public static readonly ArtifactDef sacrificeArtifactDef = new ArtifactDef { name = "Sacrifice" };
            public static readonly ArtifactDef bombArtifactDef = new ArtifactDef { name = "Bomb" };
            public static readonly ArtifactDef swarmsArtifactDef = new ArtifactDef { name = "Swarms" };
            public static readonly ArtifactDef shadowCloneArtifactDef = new ArtifactDef { name = "ShadowClone" };
            public static readonly ArtifactDef monsterTeamGainsItemsArtifactDef = new ArtifactDef { name = "MonsterTeamGainsItems" };
        }

        public static class Items
        {
            public static ItemDef Clover => ItemCatalog.GetItemDef(ItemIndex.Clover);
            public static ItemDef TitanGoldDuringTP => ItemCatalog.GetItemDef(ItemIndex.TitanGoldDuringTP);
            public static ItemDef BeetleGland => ItemCatalog.GetItemDef(ItemIndex.BeetleGland);
            public static ItemDef BoostHp => ItemCatalog.GetItemDef(ItemIndex.BoostHp);
            public static ItemDef BoostDamage => ItemCatalog.GetItemDef(ItemIndex.BoostDamage);
        }
    }

    /// <summary>Switches artifacts on the server and tells every artifact manager, as the game's own subscriptions do.</summary>
    public class RunArtifactManager : MonoBehaviour
    {
        public static RunArtifactManager instance { get; private set; }

        private readonly HashSet<ArtifactDef> enabledArtifacts = new HashSet<ArtifactDef>();

        private void OnEnable() => instance = this;

        /// <summary>When the run ends, every artifact is switched off.</summary>
        private void OnDestroy()
        {
            enabledArtifacts.ToList().ForEach(artifact => SetArtifactEnabledServer(artifact, false));
            instance = instance == this ? null : instance;
        }

        public bool IsArtifactEnabled(ArtifactDef artifactDef) => enabledArtifacts.Contains(artifactDef);

        public void SetArtifactEnabledServer(ArtifactDef artifactDef, bool newEnabled)
        {
            if (!NetworkServer.active || !(newEnabled ? enabledArtifacts.Add(artifactDef) : enabledArtifacts.Remove(artifactDef)))
            {
                return;
            }
            if (newEnabled)
            {
                CommandArtifactManager.OnArtifactEnabled(this, artifactDef);
                SacrificeArtifactManager.OnArtifactEnabled(this, artifactDef);
                BombArtifactManager.OnArtifactEnabled(this, artifactDef);
                SwarmsArtifactManager.OnArtifactEnabled(this, artifactDef);
                MonsterTeamGainsItemsArtifactManager.OnArtifactEnabled(this, artifactDef);
            }
            else
            {
                CommandArtifactManager.OnArtifactDisabled(this, artifactDef);
                SacrificeArtifactManager.OnArtifactDisabled(this, artifactDef);
                BombArtifactManager.OnArtifactDisabled(this, artifactDef);
                SwarmsArtifactManager.OnArtifactDisabled(this, artifactDef);
                MonsterTeamGainsItemsArtifactManager.OnArtifactDisabled(this, artifactDef);
            }
        }
    }

    /// <summary>The teleporter's charge: charging tries the gold titan spawn once, and a full charge is reported.</summary>
    public class TeleporterInteraction : MonoBehaviour
    {
        public static event Action<TeleporterInteraction> onTeleporterChargedGlobal;

        public float chargeDuration = 90f;
        public float chargeFraction;
        private ChargingState chargingState;

        public void FixedUpdate()
        {
            if (chargingState == null && chargeFraction < 1f)
            {
                chargingState = new ChargingState { teleporterInteraction = this };
                chargingState.OnEnter();
            }
            chargingState?.FixedUpdate();
        }

        public class ChargingState : EntityStates.EntityState
        {
            public TeleporterInteraction teleporterInteraction;

            public override void OnEnter()
            {
                if (NetworkServer.active)
                {
                    TrySpawnTitanGoldServer();
                }
            }

            public override void FixedUpdate()
            {
                TeleporterInteraction teleporter = teleporterInteraction;
                // Charge grows on every fixed step with no check for players inside the
                // teleporter's zone, unlike the game, which charges only while players stand in
                // it. For example, at a fixed step of 0.02 s with chargeDuration 90, each step
                // adds 0.02 / 90 ≈ 0.000222, so a full charge takes 4500 steps.
                if ((teleporter.chargeFraction += Time.fixedDeltaTime / teleporter.chargeDuration) >= 1f)
                {
                    teleporter.chargingState = null;
                    onTeleporterChargedGlobal?.Invoke(teleporter);
                }
            }

            /// <summary>The game's own: one gold titan ally while the player team holds the item.</summary>
            private void TrySpawnTitanGoldServer()
            {
                if (Util.GetItemCountForTeam(TeamIndex.Player, ItemIndex.TitanGoldDuringTP, true) > 0)
                {
                    DirectorPlacementRule rule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.NearestNode, minDistance = 20f, maxDistance = 130f, position = teleporterInteraction.transform.position };
                    DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(Resources.Load<SpawnCard>("SpawnCards/CharacterSpawnCards/cscTitanGoldAlly"), rule, RoR2Application.rng) { teamIndexOverride = TeamIndex.Player });
                }
            }
        }
    }

    /// <summary>
    /// The game's assets that Resources.Load finds, made on first use: the spite bomb, the command
    /// cube, the sacrifice drop table, a few characters (ally, monster and player masters with
    /// their bodies) and an interactable prefab for every name under prefabs/networkedobjects/.
    /// </summary>
    internal static class GameAssets
    {
        private const string Interactables = "prefabs/networkedobjects/";
        private static readonly Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();

        internal static UnityEngine.Object Find(string path)
        {
            string key = path.ToLowerInvariant();
            if (assets.Count == 0)
            {
                Build();
            }
            // A path that is neither built nor under the interactables folder gives null, as
            // Resources.Load does for a missing asset. Under that folder, any name gives a new
            // bare prefab with a purchase cost of 25 money, whereas the game's interactables
            // differ in cost from one another.
            if (!assets.TryGetValue(key, out UnityEngine.Object asset) && key.StartsWith(Interactables))
            {
                GameObject interactable = new GameObject(path.Substring(Interactables.Length));
                PurchaseInteraction purchase = interactable.Attach<PurchaseInteraction>();
                purchase.cost = 25;
                purchase.costType = CostTypeIndex.Money;
                assets[key] = asset = interactable;
            }
            return asset;
        }

        private static void Add(string path, UnityEngine.Object asset) => assets[path.ToLowerInvariant()] = asset;

        private static void Build()
        {
            GameObject bomb = new GameObject("SpiteBomb");
            bomb.Attach<SpiteBombController>();
            bomb.Attach<DelayBlast>();
            bomb.Attach<TeamFilter>();
            Add("Prefabs/NetworkedObjects/SpiteBomb", bomb);
            GameObject cube = new GameObject("CommandCube");
            cube.Attach<PickupIndexNetworker>();
            cube.Attach<NetworkUIPromptController>();
            cube.Attach<PickupPickerController>();
            Add("Prefabs/NetworkedObjects/CommandCube", cube);
            BasicPickupDropTable table = ScriptableObject.CreateInstance<BasicPickupDropTable>();
            table.name = "dtSacrificeArtifact";
            table.equipmentWeight = 0.1f;
            Add("DropTables/dtSacrificeArtifact", table);
            Add("SpawnCards/CharacterSpawnCards/cscTitanGoldAlly", Card("TitanGoldAlly", TeamIndex.Player, 40f, 5f, 0));
            Add("SpawnCards/CharacterSpawnCards/cscBeetleGuardAlly", Card("BeetleGuardAlly", TeamIndex.Player, 14f, 2f, 0));
            Add("SpawnCards/CharacterSpawnCards/cscLemurian", Card("Lemurian", TeamIndex.Monster, 11f, 1.5f, 20));
            Add("Prefabs/CharacterMasters/CommandoMaster", Master("Commando", TeamIndex.Player, 12f, 1f, 0));
            Add("Prefabs/CharacterMasters/CommandoMonsterMaster", Master("Commando", TeamIndex.Monster, 12f, 1f, 40));
        }

        private static CharacterSpawnCard Card(string name, TeamIndex team, float damage, float radius, uint expReward)
        {
            CharacterSpawnCard card = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            card.name = "csc" + name;
            card.prefab = Master(name, team, damage, radius, expReward);
            card.sendOverNetwork = true;
            return card;
        }

        /// <summary>A master prefab with inventory and AI, holding a body prefab whose gold reward is twice its exp reward.</summary>
        private static GameObject Master(string name, TeamIndex team, float damage, float radius, uint expReward)
        {
            GameObject body = new GameObject(name + "Body");
            CharacterBody characterBody = body.Attach<CharacterBody>();
            characterBody.baseDamage = damage;
            characterBody.bestFitRadius = radius;
            body.Attach<HealthComponent>();
            body.Attach<TeamComponent>();
            body.Attach<InputBankTest>();
            body.Attach<Deployable>();
            DeathRewards rewards = body.Attach<DeathRewards>();
            rewards.expReward = expReward;
            rewards.goldReward = 2 * expReward;
            GameObject master = new GameObject(name + "Master");
            CharacterMaster characterMaster = master.Attach<CharacterMaster>();
            characterMaster.teamIndex = team;
            characterMaster.bodyPrefab = body;
            master.Attach<Inventory>();
            master.Attach<MinionOwnership>();
            master.Attach<AIOwnership>();
            master.Attach<BaseAI>();
            return master;
        }
    }
}

namespace RoR2.Artifacts
{
    public static class CommandArtifactManager
    {
        internal static void OnArtifactEnabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
        }

        internal static void OnArtifactDisabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
        }
    }

    public static class SacrificeArtifactManager
    {
        internal static void OnArtifactEnabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
        }

        internal static void OnArtifactDisabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
        }
    }

    public static class BombArtifactManager
    {
        internal static void OnArtifactEnabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
        }

        internal static void OnArtifactDisabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
        }
    }

    public static class SwarmsArtifactManager
    {
        internal static void OnArtifactEnabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
        }

        internal static void OnArtifactDisabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
        }
    }

    /// <summary>Evolution: while on, each stage beginning grants the monster team inventory items.</summary>
    public static class MonsterTeamGainsItemsArtifactManager
    {
        private static int currentItemIterator;
        private static Inventory monsterTeamInventory;

        internal static void OnArtifactEnabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
            if (artifactDef == RoR2Content.Artifacts.monsterTeamGainsItemsArtifactDef)
            {
                monsterTeamInventory = new GameObject("MonsterTeamGainsItemsArtifactInventory").AddComponent<Inventory>();
                currentItemIterator = 0;
                Stage.onServerStageBegin += OnServerStageBegin;
            }
        }

        internal static void OnArtifactDisabled(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
            if (artifactDef == RoR2Content.Artifacts.monsterTeamGainsItemsArtifactDef)
            {
                Stage.onServerStageBegin -= OnServerStageBegin;
            }
        }

        /// <summary>The game's own grant: one tier 1 item a stage.</summary>
        private static void OnServerStageBegin(Stage stage)
        {
            monsterTeamInventory.GiveItem(Run.instance.spawnRng.NextElementUniform(ItemCatalog.tier1ItemList));
            currentItemIterator++;
        }
    }

    /// <summary>Invasions: the game's own comes once, 600 seconds into a run with the artifact on.</summary>
    public class DoppelgangerInvasionManager : MonoBehaviour
    {
        private bool invaded;

        public void FixedUpdate()
        {
            if (NetworkServer.active && !invaded && RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.shadowCloneArtifactDef) && Run.instance.GetRunStopwatch() >= 600f)
            {
                invaded = true;
                PerformInvasion(new Xoroshiro128Plus(Run.instance.seed));
            }
        }

        /// <summary>Spawns one doppelganger of each player with a body, on the monster team near that player.</summary>
        public static void PerformInvasion(Xoroshiro128Plus rng)
        {
            foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances.ToList())
            {
                GameObject body = player.master.GetBodyObject();
                if (body)
                {
                    DirectorPlacementRule rule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, minDistance = 3f, maxDistance = 40f, spawnOnTarget = body.transform };
                    DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(DoppelgangerSpawnCard.FromMaster(player.master), rule, rng) { teamIndexOverride = TeamIndex.Monster, ignoreTeamMemberLimit = true });
                }
            }
        }
    }
}
