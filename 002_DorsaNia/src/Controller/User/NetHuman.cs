using DorsaNia.Game.Main;
using umw;
using umw.BaseClass;

namespace DorsaNia.Game.User
{
    class NetHuman : UserBase
    {
        public override UserMessage Update(int n, GameMain g, Scene.ScnGame G)
        {
            message.Reset();
            return message;
        }
    }
}
