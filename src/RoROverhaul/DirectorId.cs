namespace RoROverhaul
{
    /// <summary>
    /// The id that ConfigSpawn.OnEnabledCD gives a combat director while it is registered.
    /// </summary>
    internal class DirectorId
    {
        public int id;
    }
}
