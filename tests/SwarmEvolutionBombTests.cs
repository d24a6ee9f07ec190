/*
 * Covers the Swarms, Evolution and Spite changes: spawning one monster and counting copies with
 * their items and rewards, rolling the monster team inventory when a stage begins, and the bomb
 * queue that monster deaths fill and application ticks drain. Private game state is read by
 * reflection where it has no public accessor.
 */
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.Artifacts;
using UnityEngine;
using Xunit;

namespace RoROverhaul.Tests
{
    public class SwarmEvolutionBombTests
    {
        [Fact]
        public void SwarmsDoublesMonsterSpawnsWithCutHpAndHalfRewards()
        {
            Host.NewRun();
            Host.Artifact(RoR2Content.Artifacts.swarmsArtifactDef, true);
            Host.Spawn("cscLemurian", Vector3.zero);
            // One spawn under Swarms yields two monsters, each with a CutHp stack and half the
            // rewards, exp 10 and gold 20.
            Assert.Equal(2, Host.Masters(TeamIndex.Monster).Count);
            foreach (CharacterMaster monster in Host.Masters(TeamIndex.Monster))
            {
                Assert.Equal(1, monster.inventory.GetItemCount(ItemIndex.CutHp));
                Assert.Equal(10u, monster.GetBody().GetComponent<DeathRewards>().expReward);
                Assert.Equal(20u, monster.GetBody().GetComponent<DeathRewards>().goldReward);
            }

            CharacterMaster ally = Host.Spawn("cscLemurian", Vector3.zero, TeamIndex.Player);
            // A player-team spawn is not copied and keeps its full exp of 20.
            Assert.Single(Host.Masters(TeamIndex.Player));
            Assert.Equal(0, ally.inventory.GetItemCount(ItemIndex.CutHp));
            Assert.Equal(20u, ally.GetBody().GetComponent<DeathRewards>().expReward);
        }

        [Fact]
        public void SwarmsNegativeCutsBoostAndCopiesMakeNoCopies()
        {
            Host.NewRun();
            Host.Artifact(RoR2Content.Artifacts.swarmsArtifactDef, true);
            using (Host.Config("swarm.cfg", ("AmountToSpawn", "3"), ("HPDec", "0 - 2"), ("DmgDec", "1"), ("ExpDec", "0 - 1")))
            {
                Host.Spawn("cscLemurian", Vector3.zero);
                // AmountToSpawn 3 gives exactly three monsters, so copies are not copied again.
                Assert.Equal(3, Host.Masters(TeamIndex.Monster).Count);
                foreach (CharacterMaster monster in Host.Masters(TeamIndex.Monster))
                {
                    // A negative HP cut of 2 becomes two BoostHp stacks, DmgDec 1 gives one
                    // CutDamage stack, and ExpDec of minus one doubles exp from 20 to 40.
                    Assert.Equal(2, monster.inventory.GetItemCount(ItemIndex.BoostHp));
                    Assert.Equal(1, monster.inventory.GetItemCount(Host.Plugin.CutDamage));
                    Assert.Equal(40u, monster.GetBody().GetComponent<DeathRewards>().expReward);
                }
            }
        }

        /// <summary>
        /// Reads the private static monsterTeamInventory field of the game's evolution manager.
        /// </summary>
        private static Inventory MonsterTeamInventory() =>
            (Inventory)typeof(MonsterTeamGainsItemsArtifactManager).GetField("monsterTeamInventory", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void EvolutionRollsTheMonsterTeamItemsByTheConfiguredWeights()
        {
            Host.NewRun();
            Host.Run.stageClearCount = 2;
            Host.Artifact(RoR2Content.Artifacts.monsterTeamGainsItemsArtifactDef, true);
            using (Host.Config("evolution.cfg", ("Tier1Chance", "0"), ("Tier2Chance", "1"), ("Tier3Chance", "0"), ("TierLChance", "0"), ("TierMChance", "0")))
            {
                Host.BeginStage();
                Inventory team = MonsterTeamInventory();
                // With stageClearCount 2, three items are given, all from tier 2 since only that
                // weight is nonzero.
                Assert.Equal(3, ItemCatalog.allItems.Sum(team.GetItemCount));
                Assert.Equal(3, ItemCatalog.tier2ItemList.Sum(team.GetItemCount));
            }
        }

        [Fact]
        public void EvolutionMultipleItemsBandGivesRollAmountRandomItems()
        {
            Host.NewRun();
            Host.Artifact(RoR2Content.Artifacts.monsterTeamGainsItemsArtifactDef, true);
            using (Host.Config("evolution.cfg", ("NumberOfItems", "0"), ("Tier1Chance", "0"), ("Tier2Chance", "0"), ("Tier3Chance", "0"), ("TierLChance", "0"), ("TierMChance", "1"), ("RollAmount", "4")))
            {
                Host.BeginStage();
                // With only TierMChance set, RollAmount 4 decides the total: four items in all.
                Assert.Equal(4, ItemCatalog.allItems.Sum(MonsterTeamInventory().GetItemCount));
            }
        }

        [Fact]
        public void SpiteQueuesBombsOnAMonsterDeathAndSpawnsOneATick()
        {
            Host.NewRun();
            Host.Artifact(RoR2Content.Artifacts.bombArtifactDef, true);
            // The application object's FixedUpdate drains the bomb queue, so the test creates one
            // to tick by hand.
            RoR2Application application = new GameObject("Application").AddComponent<RoR2Application>();
            CharacterBody monster = Host.Spawn("cscLemurian", new Vector3(0f, 2f, 0f)).GetBody();
            float damage = monster.damage;
            monster.healthComponent.Suicide();
            // One monster death queues six bomb requests.
            Assert.Equal(6, Host.Plugin.bombRequests.Count);

            // Each tick spawns one bomb and removes one request, leaving five.
            application.FixedUpdate();
            SpiteBombController bomb = Host.Spawned<SpiteBombController>().Single();
            Assert.Equal(5, Host.Plugin.bombRequests.Count);
            Assert.Equal(7f, bomb.delayBlast.radius);
            Assert.Equal(8f, bomb.delayBlast.maxTimer);
            // The bomb deals 1.5 times the dying monster's damage, with radius 7, timer 8 and the
            // monster team.
            Assert.Equal(damage * 1.5f, bomb.delayBlast.baseDamage, 4);
            Assert.Equal(TeamIndex.Monster, bomb.GetComponent<TeamFilter>().teamIndex);
            // Its bounce point sits at height 0 though the monster died at height 2.
            Assert.Equal(0f, bomb.bouncePosition.y);

            Host.Artifact(RoR2Content.Artifacts.bombArtifactDef, false);
            // Switching Spite off clears the queue.
            Assert.Empty(Host.Plugin.bombRequests);
        }

        [Fact]
        public void SpiteCapsTheQueueAndDropsARequestWhoseRayHitsNothing()
        {
            Host.NewRun();
            Host.Artifact(RoR2Content.Artifacts.bombArtifactDef, true);
            using (Host.Config("bomb.cfg", ("MaxBombsInQueue", "4")))
            {
                Host.Spawn("cscLemurian", new Vector3(0f, 500f, 0f)).GetBody().healthComponent.Suicide();
                // MaxBombsInQueue 4 caps the queue at four requests.
                Assert.Equal(4, Host.Plugin.bombRequests.Count);
                new GameObject("Application").AddComponent<RoR2Application>().FixedUpdate();
                // From 500 units up the ray finds nothing, so the tick drops the request without
                // spawning a bomb.
                Assert.Equal(3, Host.Plugin.bombRequests.Count);
                Assert.Empty(Host.Spawned<SpiteBombController>());
            }
        }
    }
}
