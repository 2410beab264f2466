/*
 * Holds a thread-start pause in milliseconds and never stores a negative value.
 */
namespace MeldaRix.Services.Threading.Model
{
    public class ThreadStartPauseOption
    {
        private int _pauseInMS = 0;

        public int PauseInMS
        {
            get { return _pauseInMS; }
            set { _pauseInMS = (value > 0) ? value : 0; }
        }

    }
}
