// Desktop input for the phone's stand-ins. MonoGame's mouse and keyboard may only be read on the
// game's own thread, so Program.cs adds this component and it hands them on each frame: the left
// mouse button held in the window is one finger, Escape is the Back key, and the Left and Right
// arrow keys tilt the phone.
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Stubs
{
    public class DesktopInput : GameComponent
    {
        const float TILT = 0.3f;
        bool m_escapeWasDown = false;

        public DesktopInput(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            Rectangle window = new Rectangle(0, 0, Game.Window.ClientBounds.Width, Game.Window.ClientBounds.Height);
            bool fingerDown = Game.IsActive && mouse.LeftButton == ButtonState.Pressed && window.Contains(mouse.X, mouse.Y);
            TouchPanel.SetFinger(fingerDown ? new Vector2(mouse.X, mouse.Y) : (Vector2?)null);

            KeyboardState keys = Keyboard.GetState();
            bool escapeDown = keys.IsKeyDown(Keys.Escape);
            if (escapeDown && !m_escapeWasDown)
            {
                GamePad.PressBack();
            }
            m_escapeWasDown = escapeDown;

            float tilt = 0.0f;
            if (keys.IsKeyDown(Keys.Left))
            {
                tilt -= TILT;
            }
            if (keys.IsKeyDown(Keys.Right))
            {
                tilt += TILT;
            }
            Accelerometer.SetReading(new Vector3(tilt, 0.0f, 0.0f));

            base.Update(gameTime);
        }
    }
}
