// The host's part and no more: the loader sets the config folder and creates the plugin, then the
// game starts a run as the server, switches Sacrifice on, begins a stage and lets a hundred
// monsters die. The plugin logs each drop chance it computes from sacrifice.cfg; this prints what
// each death left.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using RoR2;
using RoROverhaul;
using UnityEngine;
using UnityEngine.Networking;

string configFolder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "roroverhaul-example");
NetworkServer.active = true;
Paths.ConfigPath = configFolder;
new GameObject("Director").AddComponent<DirectorCore>();
new GameObject("BepInEx_Manager").AddComponent<SacrificeArt>();

GameObject runObject = new GameObject("Run");
RunArtifactManager artifacts = runObject.AddComponent<RunArtifactManager>();
runObject.AddComponent<Run>();
artifacts.SetArtifactEnabledServer(RoR2Content.Artifacts.sacrificeArtifactDef, true);
new GameObject("Stage").AddComponent<Stage>();

SpawnCard lemurian = Resources.Load<SpawnCard>("SpawnCards/CharacterSpawnCards/cscLemurian");
int drops = 0;
for (int i = 1; i <= 100; i++)
{
    DirectorPlacementRule rule = new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random };
    CharacterBody monster = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(lemurian, rule, RoR2Application.rng)).GetComponent<CharacterMaster>().GetBody();
    int before = NetworkServer.objects.Count;
    monster.healthComponent.Suicide();
    GenericPickupController pickup = NetworkServer.objects.Skip(before).Select(o => o.GetComponent<GenericPickupController>()).FirstOrDefault(p => p);
    drops += pickup ? 1 : 0;
    Console.WriteLine($"Monster {i} died at {monster.corePosition}: " + (pickup ? "dropped " + pickup.pickupIndex : "no drop"));
}
Console.WriteLine($"{drops} drops from 100 deaths; config files in {Path.Combine(configFolder, "RoROverhaul")}");
