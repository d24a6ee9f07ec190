// Stand-in for the hooks that the plugin loader generates for the game (On.RoR2), not the
// generator: an event per hooked method, and the game stand-in's method runs its own body through
// every hook added, the last added outermost. Also the game's entity state base (EntityStates).

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);

        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);

        public static event hook_RecalculateStats RecalculateStats;

        internal static void Invoke(global::RoR2.CharacterBody self, orig_RecalculateStats orig)
        {
            foreach (hook_RecalculateStats hook in RecalculateStats?.GetInvocationList() ?? new System.Delegate[0])
            {
                orig_RecalculateStats inner = orig;
                orig = body => hook(inner, body);
            }
            orig(self);
        }
    }

    public static class Run
    {
        public delegate void orig_Start(global::RoR2.Run self);

        public delegate void hook_Start(orig_Start orig, global::RoR2.Run self);

        public static event hook_Start Start;

        internal static void Invoke(global::RoR2.Run self, orig_Start orig)
        {
            foreach (hook_Start hook in Start?.GetInvocationList() ?? new System.Delegate[0])
            {
                orig_Start inner = orig;
                orig = run => hook(inner, run);
            }
            orig(self);
        }
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public virtual void OnEnter()
        {
        }

        public virtual void FixedUpdate()
        {
        }
    }
}
