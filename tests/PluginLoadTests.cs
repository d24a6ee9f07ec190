/*
 * Checks what loading the plugin once leaves behind: the exact set of config files with the swarm
 * defaults, the registered items, the number of patched methods and a near-certain luck roll.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RoR2;
using Xunit;

namespace RoROverhaul.Tests
{
    public class PluginLoadTests
    {
        [Fact]
        public void LoadingWritesTheConfigFilesRegistersTheItemsAndPatchesTheGame()
        {
            string[] names = { "allies", "bomb", "command", "enemySpawns", "evolution", "functionHelper", "invasion", "objectSpawnDirectorCosts", "objectSpawnForced", "objectSpawnWeights", "sacrifice", "sacrificeobjectsblacklist", "swarm" };
            // Both sides are sorted the same way, so any extra or missing file fails.
            Assert.Equal(names.Select(n => "lansazo.sacrificeart." + n + ".cfg").OrderBy(n => n), Host.FilesAfterLoad);
            string swarm = File.ReadAllText(Host.ConfigFile("swarm.cfg"));
            Assert.Contains("[SwarmArtifact]", swarm);
            Assert.Contains("## A custom spawn function.", swarm);
            Assert.Contains("AmountToSpawn = 2", swarm);

            Host.NewRun();
            using (Host.Config("swarm.cfg", ("AmountToSpawn", "5")))
            {
                // A second reload reads the edited file and leaves the new value in it.
                Host.Reload();
                Assert.Contains("AmountToSpawn = 5", File.ReadAllText(Host.ConfigFile("swarm.cfg")));
            }

            Assert.Equal("DamageCut", ItemCatalog.GetItemDef(Host.Plugin.CutDamage).name);
            Assert.True(ItemCatalog.GetItemDef(Host.Plugin.commandResist).hidden);
            Assert.Equal("CommandResist", ItemCatalog.GetItemDef(Host.Plugin.commandResist).name);

            MethodBase titanSpawn = typeof(TeleporterInteraction.ChargingState).GetMethod("TrySpawnTitanGoldServer", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Contains(titanSpawn, Harmony.GetAllPatchedMethods());
            // GetAllPatchedMethods counts patches from every Harmony instance in the process.
            Assert.Equal(20, Harmony.GetAllPatchedMethods().Count());
            UnityEngine.Random.InitState(5);
            // Luck 1000 on a 50% roll leaves a miss chance of 0.5^1001 by the same rate rule, so
            // all twenty rolls pass.
            Assert.All(Enumerable.Range(0, 20), _ => Assert.True(Util.CheckRoll(50f, 1000f, null)));
        }
    }
}
