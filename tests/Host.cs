/*
 * Stands up one server-side game process for all tests: the static constructor points the config
 * path at a fresh temp folder, loads the plugin there and records the files it wrote. Tests then
 * call NewRun for a clean run, Config to rewrite keys and make the plugin reread them, and the
 * spawn and stage helpers to drive directors and characters. All state here is static and shared,
 * which is why test parallelization is off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using RoR2;
using RoROverhaul;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoROverhaul.Tests
{
    /// <summary>
    /// The host's part, as the game and the loader do it: one server process, the plugin loaded
    /// once (Harmony is process-wide), a fresh run for each test, and config files edited as a
    /// player edits them.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// A new GUID per process gives each session its own empty folder; field initializers run
        /// before the static constructor body, so the path is ready there.
        /// </summary>
        public static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "roroverhaul-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly SacrificeArt Plugin;
        /// <summary>
        /// Sorted snapshot taken right after load, before any test edits a file.
        /// </summary>
        public static readonly string[] FilesAfterLoad;

        static Host()
        {
            NetworkServer.active = true;
            // Must be set before the plugin component is added, since loading writes its files
            // under this path.
            Paths.ConfigPath = ConfigFolder;
            new GameObject("Director").AddComponent<DirectorCore>();
            Plugin = new GameObject("BepInEx_Manager").AddComponent<SacrificeArt>();
            FilesAfterLoad = Directory.GetFiles(Path.Combine(ConfigFolder, "RoROverhaul")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        public static string ConfigFile(string name) => Path.Combine(ConfigFolder, "RoROverhaul", "lansazo.sacrificeart." + name);

        public static Run Run { get; private set; }

        /// <summary>Ends the last run (its artifacts switch off, its characters go) and starts a new one.</summary>
        public static Run NewRun(int seed = 1)
        {
            // Unity's bool test is false both before the first run and for a destroyed one.
            if (Run)
            {
                UnityEngine.Object.Destroy(Run.gameObject);
            }
            // ToList snapshots the instance list so removals during the loop cannot disturb
            // enumeration.
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList.ToList())
            {
                UnityEngine.Object.Destroy(master.GetBodyObject());
                UnityEngine.Object.Destroy(master.gameObject);
            }
            // Clearing the server object list keeps Spawned limited to what the new run creates.
            NetworkServer.objects.Clear();
            UnityEngine.Random.InitState(seed);
            GameObject runObject = new GameObject("Run");
            // Artifact and Reload go through RunArtifactManager.instance, which this component
            // provides.
            runObject.AddComponent<RunArtifactManager>();
            Run = runObject.AddComponent<Run>();
            return Run;
        }

        public static void Artifact(ArtifactDef artifact, bool on) => RunArtifactManager.instance.SetArtifactEnabledServer(artifact, on);

        /// <summary>Sets "key = value" in a config file and reloads the config, as switching Sacrifice on does; disposing puts the file back and reloads.</summary>
        public static IDisposable Config(string file, params (string key, string value)[] values)
        {
            string path = ConfigFile(file);
            string original = File.ReadAllText(path);
            string[] lines = original.Split('\n');
            foreach (var (key, value) in values)
            {
                // Matches the first line that begins with the key and " = " exactly, and a missing
                // key fails with the key as message; ("MaxSpawnCap", "2") turns that line into
                // "MaxSpawnCap = 2".
                int index = Array.FindIndex(lines, l => l.StartsWith(key + " = "));
                Assert.True(index >= 0, key);
                lines[index] = key + " = " + value;
            }
            File.WriteAllText(path, string.Join("\n", lines));
            Reload();
            // Dispose writes the untouched text back and reloads, so inside a using block the file
            // is restored even when an assertion throws.
            return new Restore(() => { File.WriteAllText(path, original); Reload(); });
        }

        public static void Reload()
        {
            // Whatever state Sacrifice is in, the two flips include one switch on, which rereads
            // the config, and end in the starting state; this needs the manager a NewRun supplies.
            bool on = RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.sacrificeArtifactDef);
            Artifact(RoR2Content.Artifacts.sacrificeArtifactDef, !on);
            Artifact(RoR2Content.Artifacts.sacrificeArtifactDef, on);
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action action;

            public Restore(Action action) => this.action = action;

            public void Dispose() => action();
        }

        public static T Load<T>(string path) where T : UnityEngine.Object => Resources.Load<T>(path);

        public static CharacterMaster Spawn(string card, Vector3 at, TeamIndex? team = null)
        {
            // Direct placement puts the character exactly at the given point; a null team keeps
            // the card's own team.
            DirectorPlacementRule rule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = at };
            GameObject spawned = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(Load<SpawnCard>("SpawnCards/CharacterSpawnCards/" + card), rule, RoR2Application.rng) { teamIndexOverride = team });
            return spawned.GetComponent<CharacterMaster>();
        }

        public static CharacterMaster Player(Vector3 at)
        {
            CharacterMaster master = UnityEngine.Object.Instantiate(Load<GameObject>("Prefabs/CharacterMasters/CommandoMaster"), at, Quaternion.identity).GetComponent<CharacterMaster>();
            // The controller marks this master as a player's, and the body is spawned at the same
            // point.
            master.gameObject.AddComponent<PlayerCharacterMasterController>();
            master.SpawnBody(at, Quaternion.identity);
            return master;
        }

        public static DirectorCard Card(string resource, int cost, int weight)
        {
            SpawnCard card = ScriptableObject.CreateInstance<SpawnCard>();
            card.name = resource;
            card.prefab = Load<GameObject>("prefabs/networkedobjects/" + resource);
            card.directorCreditCost = cost;
            card.sendOverNetwork = true;
            return new DirectorCard { spawnCard = card, selectionWeight = weight };
        }

        /// <summary>A stage whose scene director spends credit on the given cards, then the forced spawns run.</summary>
        public static SceneDirector Populate(int credit, float categoryWeight, params DirectorCard[] cards)
        {
            GameObject scene = new GameObject("SceneInfo");
            ClassicStageInfo info = scene.AddComponent<ClassicStageInfo>();
            info.sceneDirectorInteractibleCredits = credit;
            info.interactableCategories = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            info.interactableCategories.categories = new[] { new DirectorCardCategorySelection.Category { name = "Interactables", cards = cards, selectionWeight = categoryWeight } };
            return scene.AddComponent<SceneDirector>();
        }

        public static void BeginStage() => new GameObject("Stage").AddComponent<Stage>();

        public static List<CharacterMaster> Masters(TeamIndex team) => CharacterMaster.readOnlyInstancesList.Where(m => m.teamIndex == team).ToList();

        /// <summary>
        /// The Unity bool check drops destroyed entries and objects without a T are skipped; the
        /// query runs anew on each enumeration.
        /// </summary>
        public static IEnumerable<T> Spawned<T>() where T : class => NetworkServer.objects.Where(o => o).Select(o => o.GetComponent<T>()).Where(c => c != null);
    }
}
