namespace RoROverhaul
{
    /// <summary>
    /// The id that ConfigSpawn.OnEnabledCD gives a combat director while it is registered.
    /// </summary>
    internal class SI
    {
        public int i;
    }
}
