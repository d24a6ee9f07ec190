/*
 * These Harmony prefixes replace the enable and disable handlers of the Command and Sacrifice
 * artifact managers. Every prefix returns false, so the game's own handler never runs, whichever
 * artifact is passed. When the artifact matches, the prefix calls the matching
 * SacrificeArt.instance handler, with true for enabling and false for disabling. The enabling
 * prefixes call their handler only while NetworkServer.active is true. The disabling prefixes call
 * theirs on server and client alike.
 */
using R2API.Utils;

using RoR2;

using HarmonyLib;
using RoR2.Artifacts;

using UnityEngine;
using UnityEngine.Networking;

namespace RoROverhaul
{
    [HarmonyPatch(typeof(CommandArtifactManager))]
    [HarmonyPatch("OnArtifactEnabled")]
    class Patch01
    {
        private static bool Prefix(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
            // A different artifact also returns false, so the game's handler is skipped for it and
            // nothing else happens.
            if (artifactDef != RoR2Content.Artifacts.commandArtifactDef)
            {
                return false;
            }
            if (NetworkServer.active)
            {
                // Reached only on the server. Clients just log and fall through to the same false
                // return.
                SacrificeArt.instance.CommandArtifactHandler(runArtifactManager, true);
                Debug.LogWarning("[Server] PATCHING COMMAND ARTIFACT MANAGER!");
            }
            else
            {
                Debug.LogWarning("[Client] PATCHING COMMAND ARTIFACT MANAGER!");
            }

            return false;
        }
    }

    [HarmonyPatch(typeof(CommandArtifactManager))]
    [HarmonyPatch("OnArtifactDisabled")]
    class Patch03
    {
        private static bool Prefix(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
            if (artifactDef != RoR2Content.Artifacts.commandArtifactDef)
            {
                return false;
            }

            // Runs without a server check, so clients also get the disable call, with false
            // meaning disabled.
            SacrificeArt.instance.CommandArtifactHandler(runArtifactManager, false);

            return false;
        }
    }

    [HarmonyPatch(typeof(SacrificeArtifactManager))]
    [HarmonyPatch("OnArtifactEnabled")]
    class Patch02
    {
        private static bool Prefix(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
            if (artifactDef != RoR2Content.Artifacts.sacrificeArtifactDef)
            {
                return false;
            }
            // Clients return before the handler, so only the server applies the Sacrifice setup.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Client] PATCHING SACRIFICE ARTIFACT MANAGER!");

                return false;
            }
            SacrificeArt.instance.SacrificeArtifaceHandler(runArtifactManager, true);
            Debug.LogWarning("[Server] PATCHING SACRIFICE ARTIFACT MANAGER!");

            return false;
        }
    }

    [HarmonyPatch(typeof(SacrificeArtifactManager))]
    [HarmonyPatch("OnArtifactDisabled")]
    class Patch04
    {
        private static bool Prefix(RunArtifactManager runArtifactManager, ArtifactDef artifactDef)
        {
            if (artifactDef != RoR2Content.Artifacts.sacrificeArtifactDef)
            {
                return false;
            }
            // As with Command, disabling is not limited to the server.
            SacrificeArt.instance.SacrificeArtifaceHandler(runArtifactManager, false);

            return false;
        }

    }

}
