/*
 * Passes both textures straight to ButtonActor and adds nothing else.
 */
using umw;
using DorsaNia.Scene;

namespace DorsaNia.Actor
{
    /// <summary>ButtonActor の別名（OnlineLounge）</summary>
    class ImageButtonActor : ButtonActor
    {
        public ImageButtonActor(Texture texture, Texture textureSelected)
            : base(texture, textureSelected)
        {
        }
    }
}
