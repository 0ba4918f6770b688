// Stand-in for the phone's touch screen. MonoGame's own TouchPanel delivers no touches on a
// desktop, so this class, compiled into the same assembly as its callers, takes its place.
// DesktopInput puts one finger down while the left mouse button is held in the game window; a
// test puts it down with SetFinger.
namespace Microsoft.Xna.Framework.Input.Touch
{
    public static class TouchPanel
    {
        static Vector2? s_finger = null;

        /// <summary>
        /// Puts the one finger down at the position, or lifts it when the position is null.
        /// </summary>
        public static void SetFinger(Vector2? position)
        {
            s_finger = position;
        }

        public static TouchCollection GetState()
        {
            if (s_finger == null)
            {
                return new TouchCollection(new TouchLocation[0]);
            }
            return new TouchCollection(new TouchLocation[] { new TouchLocation(1, TouchLocationState.Pressed, s_finger.Value) });
        }
    }
}
