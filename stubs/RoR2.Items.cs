// Stand-in for the game (RoR2), not the game: items, pickups, inventories, drop tables, the game's
// random generator and weighted selection, as far as the plugin uses them. The item catalog holds
// a few items of each tier and the hidden stat items; R2API's ItemAPI adds to it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1,
        Syringe,
        Bear,
        Clover,
        Behemoth,
        LunarDagger,
        TitanGoldDuringTP,
        BeetleGland,
        BoostHp,
        CutHp,
        BoostDamage,
        ArtifactKey
    }

    public enum ItemTier
    {
        Tier1,
        Tier2,
        Tier3,
        Lunar,
        Boss,
        NoTier
    }

    public enum ItemTag
    {
        Damage,
        Utility
    }

    public enum EquipmentIndex
    {
        None = -1,
        CommandMissile
    }

    public struct ItemDisplayRule
    {
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTier tier;
        public bool canRemove = true;
        public bool hidden;
        public ItemTag[] tags = new ItemTag[0];
        public string unlockableName, pickupIconPath, loreToken, pickupToken, nameToken, pickupModelPath, descriptionToken;
    }

    public static class ItemCatalog
    {
        private static readonly ItemTier[] builtInTiers = { ItemTier.Tier1, ItemTier.Tier1, ItemTier.Tier2, ItemTier.Tier3, ItemTier.Lunar, ItemTier.Boss, ItemTier.Boss, ItemTier.NoTier, ItemTier.NoTier, ItemTier.NoTier, ItemTier.NoTier };
        private static readonly List<ItemDef> itemDefs = new List<ItemDef>();

        public static readonly List<ItemIndex> tier1ItemList = new List<ItemIndex>();
        public static readonly List<ItemIndex> tier2ItemList = new List<ItemIndex>();
        public static readonly List<ItemIndex> tier3ItemList = new List<ItemIndex>();
        public static readonly List<ItemIndex> lunarItemList = new List<ItemIndex>();

        static ItemCatalog()
        {
            for (int i = 0; i < builtInTiers.Length; i++)
            {
                Register(new ItemDef { name = ((ItemIndex)i).ToString(), tier = builtInTiers[i], hidden = builtInTiers[i] == ItemTier.NoTier });
            }
        }

        public static int itemCount => itemDefs.Count;

        public static IEnumerable<ItemIndex> allItems => Enumerable.Range(0, itemDefs.Count).Select(i => (ItemIndex)i);

        public static ItemDef GetItemDef(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < itemDefs.Count ? itemDefs[(int)itemIndex] : null;

        /// <summary>Gives the item the next index, lists it by its tier and makes its pickup.</summary>
        internal static ItemIndex Register(ItemDef itemDef)
        {
            itemDef.itemIndex = (ItemIndex)itemDefs.Count;
            itemDefs.Add(itemDef);
            List<ItemIndex>[] lists = { tier1ItemList, tier2ItemList, tier3ItemList, lunarItemList };
            if (itemDef.tier <= ItemTier.Lunar)
            {
                lists[(int)itemDef.tier].Add(itemDef.itemIndex);
            }
            PickupCatalog.Add(new PickupDef { itemIndex = itemDef.itemIndex, internalName = "ItemIndex." + itemDef.name });
            return itemDef.itemIndex;
        }
    }

    public struct PickupIndex
    {
        public static readonly PickupIndex none = new PickupIndex(-1);

        public readonly int value;

        public PickupIndex(int value)
        {
            this.value = value;
        }

        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;

        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;

        public override bool Equals(object obj) => obj is PickupIndex other && other.value == value;

        public override int GetHashCode() => value;

        public override string ToString() => PickupCatalog.GetPickupDef(this)?.internalName ?? "PickupIndex.none";
    }

    public class PickupDef
    {
        public PickupIndex pickupIndex;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string internalName;
    }

    public static class PickupCatalog
    {
        private static readonly List<PickupDef> pickupDefs = new List<PickupDef>();

        static PickupCatalog()
        {
            Add(new PickupDef { equipmentIndex = EquipmentIndex.CommandMissile, internalName = "EquipmentIndex.CommandMissile" });
        }

        internal static void Add(PickupDef pickupDef)
        {
            pickupDef.pickupIndex = new PickupIndex(pickupDefs.Count);
            pickupDefs.Add(pickupDef);
        }

        public static PickupDef GetPickupDef(PickupIndex pickupIndex) => pickupIndex.value >= 0 && pickupIndex.value < pickupDefs.Count ? pickupDefs[pickupIndex.value] : null;

        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => pickupDefs.Find(p => p.itemIndex == itemIndex)?.pickupIndex ?? PickupIndex.none;

        public static PickupIndex FindPickupIndex(EquipmentIndex equipmentIndex) => pickupDefs.Find(p => p.equipmentIndex == equipmentIndex)?.pickupIndex ?? PickupIndex.none;
    }

    public class Inventory : MonoBehaviour
    {
        private int[] itemStacks = new int[0];

        private void Awake()
        {
            itemStacks = new int[ItemCatalog.itemCount];
        }

        public int GetItemCount(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < itemStacks.Length ? itemStacks[(int)itemIndex] : 0;

        public int GetItemCount(ItemDef itemDef) => GetItemCount(itemDef.itemIndex);

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            // The game's GiveItem acts only while NetworkServer.active is true; this stub has no
            // such check, so it also adds stacks on a client.
            if (count <= 0 || itemIndex < 0)
            {
                return;
            }
            if ((int)itemIndex >= itemStacks.Length)
            {
                Array.Resize(ref itemStacks, ItemCatalog.itemCount);
            }
            itemStacks[(int)itemIndex] += count;
        }

        public void GiveItem(ItemDef itemDef, int count = 1) => GiveItem(itemDef.itemIndex, count);

        /// <summary>Removes at most the stacks there are.</summary>
        public void RemoveItem(ItemIndex itemIndex, int count = 1)
        {
            count = Math.Min(count, GetItemCount(itemIndex));
            if (count > 0)
            {
                itemStacks[(int)itemIndex] -= count;
            }
        }

        /// <summary>Gives count items, each drawn uniformly from the tier 1, 2 and 3 items.</summary>
        public void GiveRandomItems(int count)
        {
            List<ItemIndex> pool = ItemCatalog.tier1ItemList.Concat(ItemCatalog.tier2ItemList).Concat(ItemCatalog.tier3ItemList).ToList();
            for (int i = 0; i < count; i++)
            {
                GiveItem(RoR2Application.rng.NextElementUniform(pool));
            }
        }

        public void CopyItemsFrom(Inventory other)
        {
            itemStacks = new int[ItemCatalog.itemCount];
            foreach (ItemIndex item in ItemCatalog.allItems)
            {
                itemStacks[(int)item] = other.GetItemCount(item);
            }
        }
    }

    /// <summary>The game's xoroshiro128+ generator, seeded through splitmix64.</summary>
    public class Xoroshiro128Plus
    {
        private ulong state0, state1;

        public Xoroshiro128Plus(ulong seed)
        {
            ResetSeed(seed);
        }

        public void ResetSeed(ulong seed)
        {
            state0 = SplitMix(ref seed);
            state1 = SplitMix(ref seed);
        }

        private static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        public ulong nextUlong
        {
            get
            {
                ulong s0 = state0, s1 = state1, result = s0 + s1;
                s1 ^= s0;
                state0 = ((s0 << 24) | (s0 >> 40)) ^ s1 ^ (s1 << 16);
                state1 = (s1 << 37) | (s1 >> 27);
                return result;
            }
        }

        /// <summary>Uniform in [0, 1).</summary>
        public float nextNormalizedFloat => (nextUlong >> 40) / (float)(1 << 24);

        public float RangeFloat(float minInclusive, float maxExclusive) => minInclusive + nextNormalizedFloat * (maxExclusive - minInclusive);

        public T NextElementUniform<T>(List<T> list) => list[(int)(nextUlong % (ulong)list.Count)];
    }

    public class WeightedSelection<T>
    {
        public struct ChoiceInfo
        {
            public T value;
            public float weight;
        }

        /// <summary>The first Count entries are the choices; the rest of the array is unused.</summary>
        public ChoiceInfo[] choices;

        public WeightedSelection(int capacity = 8)
        {
            choices = new ChoiceInfo[capacity];
        }

        public int Count { get; private set; }

        public float totalWeight { get; private set; }

        public void AddChoice(T value, float weight)
        {
            if (Count == choices.Length)
            {
                Array.Resize(ref choices, Math.Max(8, Count * 2));
            }
            choices[Count++] = new ChoiceInfo { value = value, weight = weight };
            totalWeight += weight;
        }

        public void Clear()
        {
            Array.Clear(choices, 0, choices.Length);
            Count = 0;
            totalWeight = 0f;
        }

        /// <summary>The choice whose band of the summed weights holds normalizedIndex; the last one past them all.</summary>
        public T Evaluate(float normalizedIndex)
        {
            float target = normalizedIndex * totalWeight, sum = 0f;
            for (int i = 0; i < Count; i++)
            {
                sum += choices[i].weight;
                if (target < sum)
                {
                    return choices[i].value;
                }
            }
            return choices[Count - 1].value;
        }
    }

    public abstract class PickupDropTable : ScriptableObject
    {
        private static readonly List<PickupDropTable> instancesList = new List<PickupDropTable>();

        private void OnEnable() => instancesList.Add(this);

        /// <summary>Every drop table hears of each run start.</summary>
        internal static void RunStarted(Run run) => instancesList.ForEach(table => table.OnRunStart(run));

        protected virtual void OnRunStart(Run run)
        {
        }

        public abstract PickupIndex GenerateDrop(Xoroshiro128Plus rng);
    }

    public class BasicPickupDropTable : PickupDropTable
    {
        public float tier1Weight = 0.8f, tier2Weight = 0.2f, tier3Weight = 0.01f, bossWeight, lunarWeight, equipmentWeight;

        private readonly WeightedSelection<List<PickupIndex>> selection = new WeightedSelection<List<PickupIndex>>();

        protected override void OnRunStart(Run run)
        {
            selection.Clear();
            selection.AddChoice(run.availableTier1DropList, tier1Weight);
            selection.AddChoice(run.availableTier2DropList, tier2Weight);
            selection.AddChoice(run.availableTier3DropList, tier3Weight);
            selection.AddChoice(run.availableBossDropList, bossWeight);
            selection.AddChoice(run.availableLunarDropList, lunarWeight);
            selection.AddChoice(run.availableEquipmentDropList, equipmentWeight);
        }

        public override PickupIndex GenerateDrop(Xoroshiro128Plus rng)
        {
            List<PickupIndex> list = selection.Evaluate(rng.nextNormalizedFloat);
            return list.Count > 0 ? rng.NextElementUniform(list) : PickupIndex.none;
        }
    }

    public class GenericPickupController : MonoBehaviour
    {
        public struct CreatePickupInfo
        {
            public PickupIndex pickupIndex;
            public Vector3 position;
            public Quaternion rotation;
        }

        public PickupIndex pickupIndex;

        public static GenericPickupController CreatePickup(CreatePickupInfo createPickupInfo)
        {
            GameObject pickup = new GameObject("GenericPickup");
            pickup.transform.position = createPickupInfo.position;
            pickup.transform.rotation = createPickupInfo.rotation;
            GenericPickupController controller = pickup.AddComponent<GenericPickupController>();
            controller.pickupIndex = createPickupInfo.pickupIndex;
            NetworkServer.Spawn(pickup);
            return controller;
        }
    }

    public delegate void RefAction<T1, T2>(ref T1 arg1, ref T2 arg2);

    /// <summary>A droplet lands as soon as it is made: it raises onDropletHitGroundServer and leaves a pickup while shouldSpawn holds.</summary>
    public class PickupDropletController : MonoBehaviour
    {
        public static event RefAction<GenericPickupController.CreatePickupInfo, bool> onDropletHitGroundServer;

        public PickupIndex pickupIndex;
        /// <summary>
        /// The velocity is stored but never moves the droplet, which lands on the spot where it is
        /// made; in the game the droplet flies on this velocity and lands only when it touches the
        /// ground.
        /// </summary>
        public Vector3 velocity;

        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
        {
            GameObject droplet = new GameObject("PickupDroplet");
            droplet.transform.position = position;
            PickupDropletController controller = droplet.AddComponent<PickupDropletController>();
            controller.pickupIndex = pickupIndex;
            controller.velocity = velocity;
            NetworkServer.Spawn(droplet);
            controller.OnCollisionEnter();
        }

        private void OnCollisionEnter()
        {
            GenericPickupController.CreatePickupInfo info = new GenericPickupController.CreatePickupInfo { pickupIndex = pickupIndex, position = transform.position, rotation = Quaternion.identity };
            bool shouldSpawn = true;
            onDropletHitGroundServer?.Invoke(ref info, ref shouldSpawn);
            if (shouldSpawn)
            {
                GenericPickupController.CreatePickup(info);
            }
            Destroy(gameObject);
        }
    }

    public class PickupIndexNetworker : MonoBehaviour
    {
        public PickupIndex NetworkpickupIndex { get; set; }
    }
}
