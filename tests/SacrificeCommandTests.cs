/*
 * Exercises the Sacrifice and Command artifacts and the two custom items from the game side:
 * monster deaths and droplets are produced through real game calls, then the resulting pickups,
 * cubes, inventories and stats are checked. Artifacts are switched on before Config, whose reload
 * restores the state it found.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace RoROverhaul.Tests
{
    public class SacrificeCommandTests
    {
        private static readonly ArtifactDef Sacrifice = RoR2Content.Artifacts.sacrificeArtifactDef;
        private static readonly ArtifactDef Command = RoR2Content.Artifacts.commandArtifactDef;

        [Fact]
        public void SacrificeDropsAnItemOfAWeightedTierWhereAMonsterDies()
        {
            Host.NewRun();
            Host.Artifact(Sacrifice, true);
            // Only Tier2Chance is nonzero, so the drop must come from the tier 2 list, and
            // DropChance 100 makes it certain.
            using (Host.Config("sacrifice.cfg", ("DropChance", "100"), ("Tier1Chance", "0"), ("Tier2Chance", "b * 5"), ("Tier3Chance", "0"), ("LunarChance", "0"), ("EquipChance", "0")))
            {
                Host.BeginStage();
                CharacterMaster player = Host.Player(Vector3.zero);
                CharacterMaster monster = Host.Spawn("cscLemurian", new Vector3(5f, 1f, 5f));
                monster.GetBody().healthComponent.Suicide(player.GetBodyObject());
                GenericPickupController pickup = Host.Spawned<GenericPickupController>().Single();
                Assert.Contains(pickup.pickupIndex, Host.Run.availableTier2DropList);
                // The pickup appears where the monster died.
                Assert.Equal(new Vector3(5f, 1f, 5f), pickup.transform.position);

                CharacterMaster owner = Host.Spawn("cscLemurian", Vector3.zero);
                CharacterMaster minion = Host.Spawn("cscLemurian", Vector3.zero);
                minion.minionOwnership.ownerMaster = owner;
                // A minion killed by its owner adds no second pickup.
                minion.GetBody().healthComponent.Suicide(owner.GetBodyObject());
                Assert.Single(Host.Spawned<GenericPickupController>());

                Host.Artifact(Sacrifice, false);
                // With Sacrifice off, a kill leaves the count at one.
                Host.Spawn("cscLemurian", Vector3.zero).GetBody().healthComponent.Suicide(player.GetBodyObject());
                Assert.Single(Host.Spawned<GenericPickupController>());
            }
        }

        [Fact]
        public void SacrificeLeavesOutInteractablesWhoseWhitelistIsBelowOneHalf()
        {
            Host.NewRun();
            Host.Populate(40, 1f, Host.Card("Chest1", 15, 1));
            // 40 credit at cost 15 buys two chests, with 10 left over.
            Assert.Equal(2, Host.Spawned<PurchaseInteraction>().Count(p => p.name == "Chest1(Clone)"));

            Host.NewRun();
            Host.Artifact(Sacrifice, true);
            Host.Populate(40, 1f, Host.Card("Chest1", 15, 1), Host.Card("Barrel1", 5, 1));
            // With Sacrifice on the chest card is left out, so all 40 goes to barrels at 5 each,
            // giving eight.
            Assert.Equal(8, Host.Spawned<PurchaseInteraction>().Count(p => p.name == "Barrel1(Clone)"));
            Assert.DoesNotContain(Host.Spawned<PurchaseInteraction>(), p => p.name == "Chest1(Clone)");
        }

        [Fact]
        public void CommandTurnsALandingItemDropletIntoACommandCube()
        {
            Host.NewRun();
            Host.Artifact(Command, true);
            PickupIndex syringe = PickupCatalog.FindPickupIndex(ItemIndex.Syringe);
            PickupDropletController.CreatePickupDroplet(syringe, new Vector3(1f, 0f, 1f), Vector3.up * 20f);
            // The droplet lands at once here and becomes a command cube instead of a normal
            // pickup, keeping the syringe as its index and among its options.
            Assert.Empty(Host.Spawned<GenericPickupController>());
            PickupPickerController cube = Host.Spawned<PickupPickerController>().Single();
            Assert.Equal(syringe, cube.GetComponent<PickupIndexNetworker>().NetworkpickupIndex);
            Assert.Contains(syringe, cube.options);
            Assert.Equal(new Vector3(1f, 0f, 1f), cube.transform.position);

            Host.Artifact(Command, false);
            PickupDropletController.CreatePickupDroplet(syringe, Vector3.zero, Vector3.up * 20f);
            // With Command off the same droplet gives an ordinary pickup.
            Assert.Single(Host.Spawned<GenericPickupController>());
        }

        [Fact]
        public void CommandMenuGivesOneResistStackInRangeThatTheNextRecalculationSpendsOnArmor()
        {
            Host.NewRun();
            Host.Artifact(Command, true);
            using (Host.Config("command.cfg", ("ArmorAddAmount", "500")))
            {
                PickupDropletController.CreatePickupDroplet(PickupCatalog.FindPickupIndex(ItemIndex.Syringe), Vector3.zero, Vector3.up);
                PickupPickerController cube = Host.Spawned<PickupPickerController>().Single();
                CharacterMaster player = Host.Player(new Vector3(3f, 0f, 0f));
                CharacterBody body = player.GetBody();
                // Links the player to the cube's menu so the ticks below see a participant.
                cube.GetComponent<NetworkUIPromptController>().SetParticipantMaster(player);
                // Three ticks with the player in range still grant only one stack.
                for (int i = 0; i < 3; i++)
                {
                    cube.FixedUpdate();
                }
                Assert.Equal(1, player.inventory.GetItemCount(Host.Plugin.commandResist));

                // One recalculation turns the stack into 500 armor and spends it, so the next
                // recalculation is back to 0.
                body.RecalculateStats();
                Assert.Equal(500f, body.armor);
                Assert.Equal(0, player.inventory.GetItemCount(Host.Plugin.commandResist));
                body.RecalculateStats();
                Assert.Equal(0f, body.armor);

                cube.FixedUpdate();
                body.transform.position = new Vector3(30f, 0f, 0f);
                cube.FixedUpdate();
                // After the stack is spent, neither another tick in range nor one at 30 units away
                // grants a new one.
                Assert.Equal(0, player.inventory.GetItemCount(Host.Plugin.commandResist));
            }
        }

        [Fact]
        public void EachDamageCutStackHalvesDamage()
        {
            Host.NewRun();
            CharacterMaster player = Host.Player(Vector3.zero);
            player.inventory.GiveItem(ItemIndex.BoostDamage, 10);
            player.inventory.GiveItem(Host.Plugin.CutDamage, 2);
            player.GetBody().RecalculateStats();
            // Ten BoostDamage stacks double Commando's base 12 to 24, and two CutDamage stacks
            // halve twice, leaving 6.
            Assert.Equal(12f * 2f / 4f, player.GetBody().damage, 4);
        }
    }
}
