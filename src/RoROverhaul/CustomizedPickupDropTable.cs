/*
 * A drop table with its own O-prefixed tier weights that draws from a six-way weighted choice over
 * the run's available drop lists. On run start, OGenerateWeightedSelection rebuilds the selector
 * from the O weights. GenerateDrop then picks a list by weight and an element of it uniformly. Set
 * copies five weights from another table into the inherited fields, Pierce copies those into the O
 * fields, and Reflect copies the O fields back. ObossWeight is touched by none of the three.
 */
using System;
using System.Collections.Generic;

using R2API.Utils;

using RoR2;

using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.CompilerServices;

namespace RoROverhaul
{
    public class CustomizedPickupDropTable : BasicPickupDropTable
    {

        /// <summary>
        /// Holds one list per tier. The 8 is only the starting capacity.
        /// </summary>
        public WeightedSelection<List<PickupIndex>> selector = new WeightedSelection<List<PickupIndex>>(8);

        /// <summary>
        /// Defaults used until Pierce overwrites them: mostly tier 1, some tier 2, rare tier 3, and
        /// no lunar, equipment or boss drops.
        /// </summary>
        public float Otier1Weight = 0.8f;
        public float Otier2Weight = 0.2f;
        public float Otier3Weight = 0.01f;
        public float OlunarWeight = 0f;
        public float OequipmentWeight = 0f;
        public float ObossWeight = 0f;


        public void OGenerateWeightedSelection(Run run)
        {
            Debug.Log("Generated choices...");

            // Cleared first so that a rebuild does not add a second set of choices.
            selector.Clear();

            selector.AddChoice(run.availableTier1DropList, Otier1Weight);
            selector.AddChoice(run.availableTier2DropList, Otier2Weight);
            selector.AddChoice(run.availableTier3DropList, Otier3Weight);
            selector.AddChoice(run.availableLunarDropList, OlunarWeight);
            selector.AddChoice(run.availableEquipmentDropList, OequipmentWeight);
            selector.AddChoice(run.availableBossDropList, ObossWeight);
            Debug.LogWarning("New Tier1 Weight: " + Otier1Weight);
            Debug.LogWarning("New Tier2 Weight: " + Otier2Weight);
            Debug.LogWarning("New Tier3 Weight: " + Otier3Weight);
            Debug.LogWarning("New Lunar Weight: " + OlunarWeight);
            Debug.LogWarning("New Equip Weight: " + OequipmentWeight);
            Debug.LogWarning("New Boss Weight: " + ObossWeight);
        }

        public override PickupIndex GenerateDrop(Xoroshiro128Plus rng)
        {
            
            // Takes one draw from rng to choose a list, then a second one below to choose an item
            // from it.
            List<PickupIndex> choice = selector.Evaluate(rng.nextNormalizedFloat);

            // An empty list, such as having no lunar items available, gives PickupIndex.none.
            if (choice.Count <= 0)
            {
                return PickupIndex.none;
            }
            return rng.NextElementUniform<PickupIndex>(choice);
        }

        /// <summary>
        /// Does not call the base method, so only this table's own selection is built at run start.
        /// </summary>
        protected override void OnRunStart(Run run)
        {
            OGenerateWeightedSelection(run);
        }

        public void Set(BasicPickupDropTable bp)
        {
            tier1Weight = bp.tier1Weight;
            tier2Weight = bp.tier2Weight;
            tier3Weight = bp.tier3Weight;
            lunarWeight = bp.lunarWeight;
            equipmentWeight = bp.equipmentWeight;
        }
        
        public void Pierce()
        {
            // Overwrites every O weight except ObossWeight with the inherited values, which Set
            // may have just filled.
            OequipmentWeight = equipmentWeight;
            OlunarWeight = lunarWeight;
            Otier1Weight = tier1Weight;
            Otier2Weight = tier2Weight;
            Otier3Weight = tier3Weight;
        }

        public void Reflect()
        {
            equipmentWeight = OequipmentWeight;
            lunarWeight = OlunarWeight;
            tier1Weight = Otier1Weight;
            tier2Weight = Otier2Weight;
            tier3Weight = Otier3Weight;
        }
    }
}
