// Stand-in for the game (RoR2, RoR2.CharacterAI), not the game: masters, bodies, teams, deaths,
// players, the luck roll and the objects that the plugin touches (spite bombs, the command cube,
// purchasables). A body's stats are its base damage and armor, Boost Damage adding a tenth each.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex
    {
        None = -1,
        Neutral,
        Player,
        Monster
    }

    public enum DeployableSlot
    {
        BeetleGuardAlly
    }

    public class TeamComponent : MonoBehaviour
    {
        private static readonly List<TeamComponent> members = new List<TeamComponent>();

        public TeamIndex teamIndex = TeamIndex.None;

        private void OnEnable() => members.Add(this);

        private void OnDisable() => members.Remove(this);

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => members.Where(m => m.teamIndex == teamIndex).ToList().AsReadOnly();
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class CharacterMaster : MonoBehaviour
    {
        private static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();

        public TeamIndex teamIndex = TeamIndex.Monster;
        public GameObject bodyPrefab;
        private CharacterBody body;
        private List<(Deployable deployable, DeployableSlot slot)> deployables;

        public static ReadOnlyCollection<CharacterMaster> readOnlyInstancesList => instancesList.AsReadOnly();

        public Inventory inventory => GetComponent<Inventory>();

        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>();

        private void Awake() => deployables = new List<(Deployable, DeployableSlot)>();

        private void OnEnable() => instancesList.Add(this);

        private void OnDisable() => instancesList.Remove(this);

        public CharacterBody GetBody() => body ? body : null;

        public GameObject GetBodyObject() => body ? body.gameObject : null;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.teamComponent.teamIndex = teamIndex;
            body.RecalculateStats();
            return body;
        }

        /// <summary>Counts the deployables of that slot that still live.</summary>
        public int GetDeployableCount(DeployableSlot slot) => deployables.Count(d => d.deployable && d.slot == slot);

        public void AddDeployable(Deployable deployable, DeployableSlot slot)
        {
            deployable.ownerMaster = this;
            deployables.Add((deployable, slot));
        }

        /// <summary>Kills the body and removes the master for good.</summary>
        public void TrueKill()
        {
            if (body)
            {
                body.healthComponent.Suicide();
            }
            Destroy(gameObject);
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public CharacterMaster master;
        public float baseDamage = 12f;
        public float baseArmor;
        public float bestFitRadius = 1f;
        public bool wasLucky;
        private float guardResummonCooldown;

        public float damage { get; private set; }

        public float armor { get; private set; }

        public Inventory inventory => master ? master.inventory : null;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();

        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        public InputBankTest inputBank => GetComponent<InputBankTest>();

        public Transform coreTransform => transform;

        public Vector3 corePosition => transform.position;

        public void RecalculateStats() => On.RoR2.CharacterBody.Invoke(this, body => body.RecalculateBaseStats());

        private void RecalculateBaseStats()
        {
            damage = baseDamage * (1f + 0.1f * (inventory ? inventory.GetItemCount(ItemIndex.BoostDamage) : 0));
            armor = baseArmor;
        }

        public void FixedUpdate() => UpdateBeetleGuardAllies();

        /// <summary>The game's own summoning: a plain guard for each Beetle Gland, every 30 seconds.</summary>
        private void UpdateBeetleGuardAllies()
        {
            int glands = inventory ? inventory.GetItemCount(ItemIndex.BeetleGland) : 0;
            if (!NetworkServer.active || glands <= master.GetDeployableCount(DeployableSlot.BeetleGuardAlly) || (guardResummonCooldown -= Time.fixedDeltaTime) > 0f)
            {
                return;
            }
            guardResummonCooldown = 30f;
            DirectorPlacementRule rule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, minDistance = 3f, maxDistance = 40f, spawnOnTarget = transform };
            GameObject guard = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(Resources.Load<SpawnCard>("SpawnCards/CharacterSpawnCards/cscBeetleGuardAlly"), rule, RoR2Application.rng) { summonerBodyObject = gameObject });
            if (guard)
            {
                master.AddDeployable(guard.GetComponent<CharacterMaster>().GetBodyObject().GetComponent<Deployable>(), DeployableSlot.BeetleGuardAlly);
            }
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public bool alive = true;

        public CharacterBody body => GetComponent<CharacterBody>();

        /// <summary>Kills the body: the death is reported to every listener, then the body is removed.</summary>
        public void Suicide(GameObject killerOverride = null)
        {
            if (!alive)
            {
                return;
            }
            alive = false;
            GlobalEventManager.OnCharacterDeath(new DamageReport(this, killerOverride ? killerOverride.GetComponent<CharacterBody>() : null));
            Destroy(gameObject);
        }
    }

    public class DamageReport
    {
        public HealthComponent victim;
        public CharacterBody victimBody;
        public CharacterMaster victimMaster;
        public TeamIndex victimTeamIndex, attackerTeamIndex = TeamIndex.None;

        public DamageReport(HealthComponent victim, CharacterBody attackerBody)
        {
            this.victim = victim;
            victimBody = victim.body;
            victimMaster = victimBody.master;
            victimTeamIndex = victimBody.teamComponent.teamIndex;
            if (attackerBody)
            {
                attackerTeamIndex = attackerBody.teamComponent.teamIndex;
            }
        }
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;

        internal static void OnCharacterDeath(DamageReport damageReport) => onCharacterDeathGlobal?.Invoke(damageReport);
    }

    public class DeathRewards : MonoBehaviour
    {
        public uint expReward, goldReward;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimOrigin => transform.position;
    }

    public class MinionOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
    }

    public class Deployable : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> instancesList = new List<PlayerCharacterMasterController>();

        /// <summary>
        /// This is a plain field that stays true unless set; in the game, being connected follows
        /// the player's network user.
        /// </summary>
        public bool isConnected = true;

        public static ReadOnlyCollection<PlayerCharacterMasterController> instances => instancesList.AsReadOnly();

        public CharacterMaster master => GetComponent<CharacterMaster>();

        private void OnEnable() => instancesList.Add(this);

        private void OnDisable() => instancesList.Remove(this);
    }

    public static class Util
    {
        /// <summary>The game's own roll: percentChance out of 100, luck aside.</summary>
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null) => percentChance > 0f && UnityEngine.Random.Range(0f, 100f) <= percentChance;

        /// <summary>Sums the stacks of an item over a team's masters, optionally only those alive and those connected.</summary>
        public static int GetItemCountForTeam(TeamIndex teamIndex, ItemIndex itemIndex, bool requiresAlive, bool requiresConnected = true)
        {
            int count = 0;
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                PlayerCharacterMasterController player = master.GetComponent<PlayerCharacterMasterController>();
                if (master.teamIndex == teamIndex && (!requiresAlive || master.GetBody()) && (!requiresConnected || !player || player.isConnected))
                {
                    count += master.inventory.GetItemCount(itemIndex);
                }
            }
            return count;
        }
    }

    public struct LayerIndex
    {
        public int mask;

        public static readonly LayerIndex world = new LayerIndex { mask = 1 << 11 };
    }

    public class RoR2Application : MonoBehaviour
    {
        public static readonly Xoroshiro128Plus rng = new Xoroshiro128Plus((ulong)DateTime.UtcNow.Ticks);

        public static event Action onFixedUpdate;

        public void FixedUpdate() => onFixedUpdate?.Invoke();
    }

    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot
        }
    }

    public class DelayBlast : MonoBehaviour
    {
        public Vector3 position;
        public GameObject attacker;
        public float baseDamage, baseForce, radius, procCoefficient, maxTimer, timerStagger;
        public bool crit;
        public BlastAttack.FalloffModel falloffModel;
    }

    public class SpiteBombController : MonoBehaviour
    {
        public Vector3 bouncePosition;
        public float initialVelocityY;

        public DelayBlast delayBlast => GetComponent<DelayBlast>();
    }

    public class NetworkUIPromptController : MonoBehaviour
    {
        public CharacterMaster currentParticipantMaster { get; private set; }

        public void SetParticipantMaster(CharacterMaster master) => currentParticipantMaster = master;
    }

    /// <summary>The command cube's choice: the options are the items of the pickup's tier, or the pickup alone.</summary>
    public class PickupPickerController : MonoBehaviour
    {
        public float cutoffDistance = 10f;
        public PickupIndex[] options = new PickupIndex[0];
        private NetworkUIPromptController networkUIPromptController;

        private void Awake() => networkUIPromptController = GetComponent<NetworkUIPromptController>();

        public void SetOptionsFromPickupForCommandArtifact(PickupIndex pickupIndex)
        {
            ItemDef item = ItemCatalog.GetItemDef(PickupCatalog.GetPickupDef(pickupIndex).itemIndex);
            // This stub offers every catalog item of the tier; the game offers only the items of
            // the tier that the run can drop.
            options = item ? ItemCatalog.allItems.Where(i => ItemCatalog.GetItemDef(i).tier == item.tier).Select(PickupCatalog.FindPickupIndex).ToArray() : new[] { pickupIndex };
        }

        public void FixedUpdate()
        {
            if (NetworkServer.active)
            {
                FixedUpdateServer();
            }
        }

        /// <summary>A participant without a body or farther than cutoffDistance leaves the choice.</summary>
        private void FixedUpdateServer()
        {
            CharacterMaster participant = networkUIPromptController.currentParticipantMaster;
            CharacterBody body = participant ? participant.GetBody() : null;
            if (participant && (!body || (body.inputBank.aimOrigin - transform.position).sqrMagnitude > cutoffDistance * cutoffDistance))
            {
                networkUIPromptController.SetParticipantMaster(null);
            }
        }
    }

    public enum CostTypeIndex
    {
        None,
        Money,
        LunarCoin
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public int cost;
        public CostTypeIndex costType;

        /// <summary>
        /// This only sets the field; in the game it is the networked setter that also sends the new
        /// cost to clients.
        /// </summary>
        public int Networkcost { get => cost; set => cost = value; }
    }
}

namespace RoR2.CharacterAI
{
    public class AIOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
    }

    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public GameObject gameObject;
        }

        public Target leader;

        private void Awake() => leader = new Target();
    }
}
