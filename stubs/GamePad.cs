// Stand-in for the phone's Back key, read through GamePad.GetState(PlayerIndex.One).Buttons.Back.
// Compiled with its callers, it takes the place of MonoGame's GamePad. DesktopInput presses Back
// for each press of Escape, a test with PressBack; one GetState reads each press.
namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        static bool s_backPressed = false;

        public static void PressBack()
        {
            s_backPressed = true;
        }

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            Buttons buttons = s_backPressed ? Buttons.Back : 0;
            s_backPressed = false;
            return new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(buttons), new GamePadDPad());
        }
    }
}
