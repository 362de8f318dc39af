namespace Timeouts
{
    public static class Timers
    {
        /// <summary>
        /// Runs action every milliseconds until the returned handle is disposed.
        /// </summary>
        public static IDisposable SetInterval(Action action, int milliseconds)
        {
            return new Timer(_ => action(), null, milliseconds, milliseconds);
        }
    }
}
