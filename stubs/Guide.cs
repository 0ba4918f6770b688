// Stand-in for the phone's Guide (Microsoft.Xna.Framework.GamerServices); MonoGame has none.
// The game is always in trial: nothing in the program unlocks it, and only a test's own call to
// SimulateTrialMode may. The marketplace cannot be reached from here. The phone's text-entry
// screen becomes the terminal: one line is read from standard input on a background thread.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool s_trialMode = true;
        static volatile bool s_isVisible = false;

        public static bool IsTrialMode
        {
            get { return s_trialMode; }
        }

        /// <summary>
        /// For tests only: sets what IsTrialMode answers.
        /// </summary>
        public static bool SimulateTrialMode
        {
            set { s_trialMode = value; }
        }

        public static bool IsVisible
        {
            get { return s_isVisible; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: the marketplace cannot be reached here.");
        }

        /// <summary>
        /// Reads one line while IsVisible is true, then calls back with the state passed in. A
        /// closed input is the phone's Cancel.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            Console.WriteLine("{0}: {1}", title, description);
            s_isVisible = true;
            Task<string> input = Task.Factory.StartNew(s => Console.ReadLine(), state, TaskCreationOptions.LongRunning);
            input.ContinueWith(t =>
            {
                s_isVisible = false;
                callback(t);
            });
            return input;
        }

        /// <summary>
        /// The line typed, or null when the input was closed.
        /// </summary>
        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }
    }
}
