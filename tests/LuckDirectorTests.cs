/*
 * Drives the luck roll and the director changes through the game's own entry points: pass rates
 * over many draws, combat director ticks under a configured cap, card formulas and forced spawns.
 * Config edits sit in using blocks, so each file is restored when the test ends.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using RoR2;
using UnityEngine;
using Xunit;

namespace RoROverhaul.Tests
{
    public class LuckDirectorTests
    {
        /// <summary>
        /// Fraction of 20000 rolls that pass, so the ranges below allow about a percent of noise.
        /// </summary>
        private static float PassRate(float chance, float luck)
        {
            int passes = 0;
            for (int i = 0; i < 20000; i++)
            {
                passes += Util.CheckRoll(chance, luck, null) ? 1 : 0;
            }
            return passes / 20000f;
        }

        [Fact]
        public void LuckRerollsTheChanceAndMarksOnlyPassesThatLuckAloneMade()
        {
            Host.NewRun();
            UnityEngine.Random.InitState(3);
            // A chance of zero or below never passes, whatever the luck.
            Assert.False(Util.CheckRoll(0f, 10f, null));
            Assert.False(Util.CheckRoll(-5f, 10f, null));
            Assert.InRange(PassRate(10f, 0f), 0.09f, 0.11f);
            // With luck 1 the rate matches two tries at 10%: 1 - 0.9^2 = 0.19.
            Assert.InRange(PassRate(10f, 1f), 0.18f, 0.20f);
            // Negative luck pulls the rate to about 0.01, the same as passing two 10% tries in a
            // row.
            Assert.InRange(PassRate(10f, -0.5f), 0.005f, 0.015f);
            // Luck 3 behaves like four tries: 1 - 0.9^4 = 0.3439.
            Assert.InRange(PassRate(10f, 3f), 1f - 0.6661f - 0.01f, 1f - 0.6561f + 0.01f);

            CharacterBody body = Host.Player(Vector3.zero).GetBody();
            bool sawLucky = false, sawPlain = false;
            for (int seed = 0; seed < 400; seed++)
            {
                // Reads the first draw, then reseeds so CheckRoll consumes that same value; one
                // draw is compared with the raised chance 0.19, and wasLucky is set only for draws
                // in 0.1..0.19, e.g. 0.15 passes lucky, 0.05 passes plain, 0.5 fails.
                UnityEngine.Random.InitState(seed);
                float draw = UnityEngine.Random.Range(0f, 100f) / 100f;
                UnityEngine.Random.InitState(seed);
                body.wasLucky = false;
                Assert.Equal(draw <= 0.19f, Util.CheckRoll(10f, 1f, body.master));
                Assert.Equal(draw > 0.1f && draw <= 0.19f, body.wasLucky);
                sawLucky |= body.wasLucky;
                sawPlain |= draw <= 0.1f;
            }
            // Both kinds of pass must have come up, or the checks above proved nothing.
            Assert.True(sawLucky && sawPlain);
        }

        /// <summary>
        /// Reads the static recorded dictionary of ConfigSpawn by reflection to see which directors
        /// are tracked.
        /// </summary>
        private static IDictionary Recorded() => (IDictionary)typeof(SacrificeArt).Assembly.GetType("RoROverhaul.ConfigSpawn").GetField("recorded").GetValue(null);

        [Fact]
        public void CombatDirectorKeepsTheMonsterTeamUnderTheStageCap()
        {
            Host.NewRun();
            CharacterMaster player = Host.Player(Vector3.zero);
            CombatDirector director = new GameObject("Director").AddComponent<CombatDirector>();
            Assert.True(Recorded().Contains(director));
            director.monsterCards = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            director.monsterCards.categories = new[] { new DirectorCardCategorySelection.Category { cards = new[] { new DirectorCard { spawnCard = Host.Load<SpawnCard>("SpawnCards/CharacterSpawnCards/cscLemurian") } }, selectionWeight = 1f } };
            using (Host.Config("enemySpawns.cfg", ("MaxSpawnCap", "2"), ("NonBossEnemySpawn", "b - 5")))
            {
                Host.BeginStage();
                director.FixedUpdate();
                Assert.Same(player.GetBodyObject(), director.currentSpawnTarget);
                bool cardReset = false;
                for (int i = 0; i < 1000; i++)
                {
                    director.FixedUpdate();
                    // With MaxSpawnCap 2 the monster team never exceeds two members on any of the
                    // 1000 ticks, yet it does reach two.
                    Assert.InRange(TeamComponent.GetTeamMembers(TeamIndex.Monster).Count, 0, 2);
                    Assert.Same(player.GetBodyObject(), director.currentSpawnTarget);
                    // The current card must be cleared at least once, which the loop records.
                    cardReset |= director.currentMonsterCard == null;
                }
                Assert.True(cardReset);
                Assert.Equal(2, TeamComponent.GetTeamMembers(TeamIndex.Monster).Count);
                Assert.Equal(1, director.maximumNumberToSpawnBeforeSkipping);
            }
            director.enabled = false;
            Assert.False(Recorded().Contains(director));
        }

        [Fact]
        public void OneWaveDirectorPastTheTeamCapStopsAfterItsWaveFails()
        {
            Host.NewRun();
            CombatDirector director = new GameObject("Director").AddComponent<CombatDirector>();
            director.customName = "Monsters";
            director.shouldSpawnOneWave = true;
            director.ignoreTeamSizeLimit = true;
            director.currentMonsterCard = new DirectorCard { spawnCard = Host.Load<SpawnCard>("SpawnCards/CharacterSpawnCards/cscLemurian") };
            using (Host.Config("enemySpawns.cfg", ("MaxSpawnCap", "0"), ("TeleporterEventEnemySpawn", "b - 3")))
            {
                Host.BeginStage();
                for (int i = 0; i < 1000 && director.enabled; i++)
                {
                    director.FixedUpdate();
                }
                Assert.False(director.enabled);
                // Three monsters are spawned though MaxSpawnCap is 0, since the director ignores
                // the team size limit; once done it is no longer tracked.
                Assert.Equal(3, Host.Masters(TeamIndex.Monster).Count);
                Assert.False(Recorded().Contains(director));
            }
        }

        [Fact]
        public void ConfiguredInteractablesGetTheirCostAndWeightFormulas()
        {
            Host.NewRun();
            DirectorCard chest = Host.Card("Chest1", 15, 3), other = Host.Card("Lockbox", 10, 2), unlisted = Host.Card("Pot", 10, 2);
            using (Host.Config("objectSpawnDirectorCosts.cfg", ("SmallChest", "b * 2"), ("Lockbox", "0.2")))
            using (Host.Config("objectSpawnWeights.cfg", ("SmallChest", "b + bb")))
            {
                SceneDirector director = Host.Populate(0, 10f, chest, other, unlisted);
                // Chest1 follows the SmallChest keys: cost 15 doubles to 30 and weight 3 becomes
                // 13; the constant 0.2 ends as Lockbox cost 1, and Pot, with no key, keeps 10 and
                // 2.
                Assert.Equal(30, chest.spawnCard.directorCreditCost);
                Assert.Equal(13, chest.selectionWeight);
                Assert.Equal(1, other.spawnCard.directorCreditCost);
                Assert.Equal(2, other.selectionWeight);
                Assert.Equal(10, unlisted.spawnCard.directorCreditCost);
                Assert.Equal(2, unlisted.selectionWeight);

                MethodInfo generate = typeof(SceneDirector).GetMethod("GenerateInteractableCardSelection", BindingFlags.Instance | BindingFlags.NonPublic);
                generate.Invoke(director, null);
                // Generating the selection again does not apply the formulas a second time.
                Assert.Equal(30, chest.spawnCard.directorCreditCost);
                Assert.Equal(13, chest.selectionWeight);
                ClassicStageInfo.instance.interactableCategories.categories[0].cards[0] = Host.Card("Chest1", 15, 3);
                var selection = (WeightedSelection<DirectorCard>)generate.Invoke(director, null);
                // A fresh Chest1 card is rewritten to weight 13 during generation, and its choice
                // weight is its share of the category, 13 of 13 + 2 + 2, times the category weight
                // 10.
                Assert.Equal(13f / 17f * 10f, selection.choices[0].weight, 3);
            }
        }

        [Fact]
        public void ForcedSpawnsPlaceEachResourceWithADifficultyScaledCost()
        {
            Host.NewRun().difficultyCoefficient = 2f;
            using (Host.Config("objectSpawnForced.cfg", ("SmallChest", "2"), ("ShrineChance", "0 - 3")))
            {
                // No credit, so only forced spawns appear: two small chests and no shrine from a
                // negative count, each priced at 59 under difficulty coefficient 2.
                Host.Populate(0, 1f);
                PurchaseInteraction[] chests = Host.Spawned<PurchaseInteraction>().ToArray();
                Assert.Equal(2, chests.Length);
                Assert.All(chests, chest => Assert.Equal("Chest1(Clone)", chest.name));
                Assert.All(chests, chest => Assert.Equal(59, chest.cost));
            }
        }
    }
}
