/*
 * Drives a run, the invasion manager, a teleporter and a character body by hand through
 * FixedUpdate, with no frame loop. Each test sets options through Host.Config inside a using block
 * so they apply only within it. It then checks the masters spawned on each team: their counts,
 * inventories, rewards, owners and how long they live.
 */
using System.Linq;
using RoR2;
using RoR2.Artifacts;
using RoR2.CharacterAI;
using UnityEngine;
using Xunit;

namespace RoROverhaul.Tests
{
    public class AllyInvasionTests
    {
        /// <summary>
        /// Steps the run before the manager on each pass, so the manager always sees the stopwatch
        /// the run has just set. The loop ends only once the run's stopwatch reaches until, so it
        /// relies on the run's FixedUpdate moving it forward.
        /// </summary>
        private static void Tick(Run run, DoppelgangerInvasionManager manager, float until)
        {
            while (run.GetRunStopwatch() < until)
            {
                run.FixedUpdate();
                manager.FixedUpdate();
            }
        }

        [Fact]
        public void InvasionsComeEveryDeltaWithTheConfiguredDoppelgangers()
        {
            Run run = Host.NewRun();
            DoppelgangerInvasionManager manager = run.gameObject.AddComponent<DoppelgangerInvasionManager>();
            CharacterMaster player = Host.Player(Vector3.zero);
            player.inventory.GiveItem(ItemIndex.Syringe, 4);
            Host.Artifact(RoR2Content.Artifacts.shadowCloneArtifactDef, true);
            using (Host.Config("invasion.cfg", ("Doppleganger_to_player_ratio", "2"), ("Doppleganger_spawn_delta", "5"), ("DamageCut", "2"), ("HealthCut", "0-1"), ("EXPCut", "1"), ("GoldCut", "2")))
            {
                // By 5.5 s with a 5 s delta nothing has spawned yet. By 6.5 s one wave has come:
                // at a ratio of 2 with one player, that is two doppelgangers.
                Tick(run, manager, 5.5f);
                Assert.Empty(Host.Masters(TeamIndex.Monster));
                Tick(run, manager, 6.5f);
                Assert.Equal(2, Host.Masters(TeamIndex.Monster).Count);
                foreach (CharacterMaster doppelganger in Host.Masters(TeamIndex.Monster))
                {
                    // Each copy gets the player's 4 syringes. DamageCut 2 adds 2 of the plugin's
                    // damage item, and the HealthCut setting is expected to give 1 BoostHp. The
                    // exp and gold cuts are expected to leave a reward of 20 each.
                    Assert.Equal(4, doppelganger.inventory.GetItemCount(ItemIndex.Syringe));
                    Assert.Equal(2, doppelganger.inventory.GetItemCount(Host.Plugin.CutDamage));
                    Assert.Equal(1, doppelganger.inventory.GetItemCount(ItemIndex.BoostHp));
                    Assert.Equal(20u, doppelganger.GetBody().GetComponent<DeathRewards>().expReward);
                    Assert.Equal(20u, doppelganger.GetBody().GetComponent<DeathRewards>().goldReward);
                }
                // A second wave by 11.5 s adds two more, making 4, so earlier doppelgangers stay
                // alive.
                Tick(run, manager, 11.5f);
                Assert.Equal(4, Host.Masters(TeamIndex.Monster).Count);
            }
        }

        [Fact]
        public void InvasionItemChangeRemovesItsShareAndNoArtifactMeansNoInvasion()
        {
            Run run = Host.NewRun();
            DoppelgangerInvasionManager manager = run.gameObject.AddComponent<DoppelgangerInvasionManager>();
            Host.Player(Vector3.zero).inventory.GiveItem(ItemIndex.Syringe, 4);
            using (Host.Config("invasion.cfg", ("Doppleganger_spawn_delta", "5"), ("ItemGivenPercentChange", "0 - 50")))
            {
                // Without the shadow clone artifact no invasion comes, even past the delta.
                Tick(run, manager, 6.5f);
                Assert.Empty(Host.Masters(TeamIndex.Monster));
                Host.Artifact(RoR2Content.Artifacts.shadowCloneArtifactDef, true);
                Tick(run, manager, 11.5f);
                // With the artifact on, a single doppelganger spawns at the default ratio. Its 2
                // syringes out of the player's 4 show that the configured change removed half the
                // share.
                Assert.Equal(2, Host.Masters(TeamIndex.Monster).Single().inventory.GetItemCount(ItemIndex.Syringe));
            }
        }

        [Fact]
        public void GoldTitansSpawnOnThePlayerTeamWhileChargingAndDieWhenCharged()
        {
            Host.NewRun();
            CharacterMaster player = Host.Player(new Vector3(10f, 0f, 10f));
            player.inventory.GiveItem(ItemIndex.TitanGoldDuringTP, 2);
            using (Host.Config("allies.cfg", ("GoldSwarm", "n")))
            {
                TeleporterInteraction teleporter = new GameObject("Teleporter").AddComponent<TeleporterInteraction>();
                teleporter.chargeDuration = 1f;
                // A single teleporter update is enough to spawn one gold titan per
                // TitanGoldDuringTP stack on the player team.
                teleporter.FixedUpdate();
                CharacterMaster[] titans = Host.Masters(TeamIndex.Player).Where(m => m.name.StartsWith("TitanGoldAlly")).ToArray();
                Assert.Equal(2, titans.Length);
                foreach (CharacterMaster titan in titans)
                {
                    Assert.Equal(20, titan.inventory.GetItemCount(ItemIndex.BoostHp));
                    Assert.Equal(6, titan.inventory.GetItemCount(ItemIndex.BoostDamage));
                    // Distances are squared on both sides, so each titan must stand between 19.9
                    // and 130.1 units from the player's body.
                    Assert.InRange((titan.GetBody().corePosition - player.GetBody().corePosition).sqrMagnitude, 19.9f * 19.9f, 130.1f * 130.1f);
                }
                // Sixty steps are 1.2 s at the stub's default fixedDeltaTime of 0.02, which is
                // past the 1 s charge.
                for (int i = 0; i < 60; i++)
                {
                    teleporter.FixedUpdate();
                }
                // Assert.False relies on Object's implicit bool, which is false once a titan has
                // been destroyed.
                Assert.All(titans, titan => Assert.False(titan));
            }
        }

        [Fact]
        public void ABeetleGlandSummonsOneGuardLedByItsBodyWithTheConfiguredBoosts()
        {
            Host.NewRun();
            CharacterMaster player = Host.Player(Vector3.zero);
            player.inventory.GiveItem(ItemIndex.BeetleGland);
            player.inventory.GiveItem(ItemIndex.Clover, 3);
            using (Host.Config("allies.cfg", ("BeetleHP", "b + l"), ("BeetleDmg", "b + 2")))
            {
                CharacterBody body = player.GetBody();
                // 100 body updates give the gland time to summon its guard.
                for (int i = 0; i < 100; i++)
                {
                    body.FixedUpdate();
                }
                CharacterMaster guard = Host.Masters(TeamIndex.Player).Single(m => m.name.StartsWith("BeetleGuardAlly"));
                // These counts come from the BeetleHP and BeetleDmg expressions applied to one
                // gland and 3 clovers.
                Assert.Equal(33, guard.inventory.GetItemCount(ItemIndex.BoostHp));
                Assert.Equal(12, guard.inventory.GetItemCount(ItemIndex.BoostDamage));
                Assert.Same(player, guard.GetComponent<AIOwnership>().ownerMaster);
                Assert.Same(body.gameObject, guard.GetComponent<BaseAI>().leader.gameObject);
                Assert.Equal(1, player.GetDeployableCount(DeployableSlot.BeetleGuardAlly));

                // After TrueKill, one body update frees the deployable slot, and 50 more updates
                // let the gland summon a replacement.
                guard.TrueKill();
                body.FixedUpdate();
                Assert.Equal(0, player.GetDeployableCount(DeployableSlot.BeetleGuardAlly));
                for (int i = 0; i < 50; i++)
                {
                    body.FixedUpdate();
                }
                Assert.Equal(1, player.GetDeployableCount(DeployableSlot.BeetleGuardAlly));
            }
        }
    }
}
