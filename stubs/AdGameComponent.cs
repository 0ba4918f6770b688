// Stand-in for the phone's ad service (Microsoft.Advertising.Mobile.Xna). The ad service is not
// rebuilt: the component does nothing, and CreateAd hands back a visible ad that shows nothing.
using Microsoft.Xna.Framework;

namespace Microsoft.Advertising.Mobile.Xna
{
    public class AdGameComponent : GameComponent
    {
        static AdGameComponent s_current = null;

        AdGameComponent(Game game)
            : base(game)
        {
        }

        public static void Initialize(Game game, string applicationId)
        {
            s_current = new AdGameComponent(game);
        }

        public static AdGameComponent Current
        {
            get { return s_current; }
        }

        public DrawableAd CreateAd(string adUnitId, Rectangle area)
        {
            return new DrawableAd();
        }
    }

    public class DrawableAd
    {
        public bool Visible = true;
        public bool BorderEnabled;
    }
}
