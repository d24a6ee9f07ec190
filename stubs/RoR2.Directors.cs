// Stand-in for the game (RoR2), not the game: spawn cards, the director core that places them on
// the flat ground and reports each spawn, the scene director that populates a stage with
// interactables, and the combat director that spawns monsters. Placement is plain geometry: around
// a target or point between the rule's distances, or anywhere within 100 units for Random.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class SpawnCard : ScriptableObject
    {
        public struct SpawnResult
        {
            public bool success;
            public DirectorSpawnRequest spawnRequest;
            public GameObject spawnedInstance;
        }

        public GameObject prefab;
        public bool sendOverNetwork;
        public bool occupyPosition;
        public int directorCreditCost;

        public static event Action<SpawnResult> onSpawnedServerGlobal;

        internal static void OnSpawned(SpawnResult result) => onSpawnedServerGlobal?.Invoke(result);

        internal virtual GameObject DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest request)
        {
            GameObject spawned = Instantiate(prefab, position, rotation);
            if (sendOverNetwork)
            {
                NetworkServer.Spawn(spawned);
            }
            return spawned;
        }
    }

    /// <summary>Spawns a master on its team, or on the request's team, with its body, then runs the pre-spawn setup on it.</summary>
    public class CharacterSpawnCard : SpawnCard
    {
        public virtual Action<CharacterMaster> GetPreSpawnSetupCallback() => null;

        internal override GameObject DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest request)
        {
            GameObject spawned = base.DoSpawn(position, rotation, request);
            CharacterMaster master = spawned.GetComponent<CharacterMaster>();
            master.teamIndex = request.teamIndexOverride ?? master.teamIndex;
            master.SpawnBody(position, rotation);
            GetPreSpawnSetupCallback()?.Invoke(master);
            return spawned;
        }
    }

    /// <summary>A monster copy of a player: the game's setup gives it the player's items.</summary>
    public class DoppelgangerSpawnCard : CharacterSpawnCard
    {
        private CharacterMaster srcCharacterMaster;

        public static DoppelgangerSpawnCard FromMaster(CharacterMaster srcCharacterMaster)
        {
            DoppelgangerSpawnCard card = CreateInstance<DoppelgangerSpawnCard>();
            card.prefab = Resources.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster");
            card.srcCharacterMaster = srcCharacterMaster;
            return card;
        }

        public override Action<CharacterMaster> GetPreSpawnSetupCallback()
        {
            Inventory source = srcCharacterMaster.inventory;
            return master => master.inventory.CopyItemsFrom(source);
        }
    }

    public class DirectorPlacementRule
    {
        public enum PlacementMode
        {
            Direct,
            Approximate,
            NearestNode,
            Random
        }

        public PlacementMode placementMode;
        public float minDistance, maxDistance;
        public Vector3 position;
        public Transform spawnOnTarget;
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public GameObject summonerBodyObject;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    public class DirectorCore : MonoBehaviour
    {
        public static DirectorCore instance { get; private set; }

        private void OnEnable() => instance = this;

        private void OnDisable() => instance = instance == this ? null : instance;

        /// <summary>Places the card's prefab by the request's rule and reports the result; null where the card has no prefab.</summary>
        public GameObject TrySpawnObject(DirectorSpawnRequest directorSpawnRequest)
        {
            DirectorPlacementRule rule = directorSpawnRequest.placementRule;
            Xoroshiro128Plus rng = directorSpawnRequest.rng;
            Vector3 position;
            if (rule.placementMode == DirectorPlacementRule.PlacementMode.Random)
            {
                position = new Vector3(rng.RangeFloat(-100f, 100f), 0f, rng.RangeFloat(-100f, 100f));
            }
            else
            {
                position = rule.spawnOnTarget ? rule.spawnOnTarget.position : rule.position;
                if (rule.placementMode != DirectorPlacementRule.PlacementMode.Direct)
                {
                    double angle = rng.RangeFloat(0f, 2f * (float)Math.PI);
                    float distance = rng.RangeFloat(rule.minDistance, rule.maxDistance);
                    position = new Vector3(position.x + distance * (float)Math.Cos(angle), 0f, position.z + distance * (float)Math.Sin(angle));
                }
            }
            SpawnCard card = directorSpawnRequest.spawnCard;
            // The request's ignoreTeamMemberLimit and the card's occupyPosition have no effect in
            // this stub. The game refuses a character spawn once the team is over its member
            // limit, unless that flag is set, and can also fail for want of a free spot.
            GameObject spawned = card && card.prefab ? card.DoSpawn(position, Quaternion.identity, directorSpawnRequest) : null;
            SpawnCard.OnSpawned(new SpawnCard.SpawnResult { success = spawned, spawnRequest = directorSpawnRequest, spawnedInstance = spawned });
            return spawned;
        }
    }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight = 1;
    }

    public class DirectorCardCategorySelection : ScriptableObject
    {
        public struct Category
        {
            public string name;
            public DirectorCard[] cards;
            public float selectionWeight;
        }

        public Category[] categories = new Category[0];

        /// <summary>Copies the categories and their card lists; the cards themselves are shared.</summary>
        public void CopyFrom(DirectorCardCategorySelection src)
        {
            categories = (Category[])src.categories.Clone();
            for (int i = 0; i < categories.Length; i++)
            {
                categories[i].cards = (DirectorCard[])categories[i].cards.Clone();
            }
        }

        public void RemoveCardsThatFailFilter(Predicate<DirectorCard> predicate)
        {
            for (int i = 0; i < categories.Length; i++)
            {
                categories[i].cards = Array.FindAll(categories[i].cards, predicate);
            }
        }

        /// <summary>Each card weighs its category's weight times its share of the category's card weights.</summary>
        public WeightedSelection<DirectorCard> GenerateDirectorCardWeightedSelection()
        {
            WeightedSelection<DirectorCard> selection = new WeightedSelection<DirectorCard>();
            foreach (Category category in categories)
            {
                float sum = category.cards.Sum(card => card.selectionWeight);
                foreach (DirectorCard card in category.cards)
                {
                    selection.AddChoice(card, category.selectionWeight * card.selectionWeight / sum);
                }
            }
            return selection;
        }
    }

    public class ClassicStageInfo : MonoBehaviour
    {
        public static ClassicStageInfo instance { get; private set; }

        public DirectorCardCategorySelection interactableCategories;
        public int sceneDirectorInteractibleCredits;

        private void OnEnable() => instance = this;
    }

    /// <summary>Populates the stage on the server: spends the stage's interactable credit on cards of the generated selection.</summary>
    public class SceneDirector : MonoBehaviour
    {
        public int interactableCredit;
        private Xoroshiro128Plus rng;

        public static event Action<SceneDirector> onPrePopulateSceneServer;
        public static event Action<SceneDirector> onPostPopulateSceneServer;
        public static event Action<SceneDirector, DirectorCardCategorySelection> onGenerateInteractableCardSelection;

        private void Start()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            rng = new Xoroshiro128Plus(RoR2Application.rng.nextUlong);
            interactableCredit = ClassicStageInfo.instance.sceneDirectorInteractibleCredits;
            onPrePopulateSceneServer?.Invoke(this);
            WeightedSelection<DirectorCard> selection = GenerateInteractableCardSelection();
            while (selection.Count > 0)
            {
                DirectorCard card = selection.Evaluate(rng.nextNormalizedFloat);
                int cost = Math.Max(1, card.spawnCard.directorCreditCost);
                if (cost > interactableCredit)
                {
                    // The first draw that costs more than the remaining credit ends population,
                    // even when cheaper cards remain. The game draws only among the cards it can
                    // still afford.
                    break;
                }
                interactableCredit -= cost;
                DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(card.spawnCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random }, rng));
            }
            onPostPopulateSceneServer?.Invoke(this);
        }

        private WeightedSelection<DirectorCard> GenerateInteractableCardSelection()
        {
            DirectorCardCategorySelection categories = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            categories.CopyFrom(ClassicStageInfo.instance.interactableCategories);
            onGenerateInteractableCardSelection?.Invoke(this, categories);
            return categories.GenerateDirectorCardWeightedSelection();
        }
    }

    /// <summary>
    /// Spawns its current monster card on the monster team around its target, at most
    /// maximumNumberToSpawnBeforeSkipping in a wave; a full wave fails one attempt and starts anew.
    /// With no current card, it draws one from its monsterCards.
    /// </summary>
    public class CombatDirector : MonoBehaviour
    {
        private static readonly List<CombatDirector> instancesList = new List<CombatDirector>();

        public string customName = "";
        public DirectorCard currentMonsterCard;
        public DirectorCardCategorySelection monsterCards;
        public GameObject currentSpawnTarget;
        public int maximumNumberToSpawnBeforeSkipping = 6;
        public bool targetPlayers = true, ignoreTeamSizeLimit, shouldSpawnOneWave, resetMonsterCardIfFailed = true;
        public float monsterSpawnTimer, minSeriesSpawnInterval = 0.1f, maxSeriesSpawnInterval = 1f, minRerollSpawnInterval = 2.33f, maxRerollSpawnInterval = 4.33f;
        private Xoroshiro128Plus rng;
        private float playerRetargetTimer;
        private bool hasStartedWave;
        private int spawnCountInCurrentWave;
        private DirectorMoneyWave[] moneyWaves = new DirectorMoneyWave[0];

        /// <summary>A wave of director credit; the stand-in's director spends none.</summary>
        private class DirectorMoneyWave
        {
        }

        private void Awake() => rng = new Xoroshiro128Plus(RoR2Application.rng.nextUlong);

        private void OnEnable() => instancesList.Add(this);

        private void OnDisable() => instancesList.Remove(this);

        public void FixedUpdate()
        {
            if (NetworkServer.active)
            {
                Simulate(Time.fixedDeltaTime);
            }
        }

        /// <summary>The game's own tick: an attempt each time the spawn timer runs out.</summary>
        private void Simulate(float deltaTime)
        {
            if ((monsterSpawnTimer -= deltaTime) <= 0f)
            {
                bool spawned = AttemptSpawnOnTarget(currentSpawnTarget ? currentSpawnTarget.transform : null, DirectorPlacementRule.PlacementMode.Approximate);
                monsterSpawnTimer += spawned ? rng.RangeFloat(minSeriesSpawnInterval, maxSeriesSpawnInterval) : rng.RangeFloat(minRerollSpawnInterval, maxRerollSpawnInterval);
            }
        }

        private bool AttemptSpawnOnTarget(Transform spawnTarget, DirectorPlacementRule.PlacementMode placementMode)
        {
            if (currentMonsterCard == null && monsterCards)
            {
                WeightedSelection<DirectorCard> selection = monsterCards.GenerateDirectorCardWeightedSelection();
                currentMonsterCard = selection.Count > 0 ? selection.Evaluate(rng.nextNormalizedFloat) : null;
            }
            // No credit is checked or spent here, so the wave count is the only limit. In the
            // game, each spawn costs the card's directorCreditCost out of the director's monster
            // credit.
            if (currentMonsterCard == null || spawnCountInCurrentWave >= maximumNumberToSpawnBeforeSkipping)
            {
                spawnCountInCurrentWave = 0;
                return false;
            }
            DirectorPlacementRule rule = new DirectorPlacementRule { placementMode = placementMode, minDistance = 10f, maxDistance = 60f, spawnOnTarget = spawnTarget };
            if (!DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(currentMonsterCard.spawnCard, rule, rng) { teamIndexOverride = TeamIndex.Monster }))
            {
                return false;
            }
            spawnCountInCurrentWave++;
            return true;
        }

        /// <summary>
        /// Nothing in this stub calls this method, and targetPlayers and playerRetargetTimer are
        /// never read, so the target changes only when it is set from outside. The game's director
        /// calls it on a retarget timer when targetPlayers is set.
        /// </summary>
        private void PickPlayerAsSpawnTarget()
        {
            List<GameObject> bodies = PlayerCharacterMasterController.instances.Select(p => p.master.GetBodyObject()).Where(b => b).ToList();
            currentSpawnTarget = bodies.Count > 0 ? rng.NextElementUniform(bodies) : null;
        }
    }
}
