/*
 * A user whose update only resets its message and returns it, ignoring the game arguments.
 */
using DorsaNia.Game.Main;
using umw;

namespace DorsaNia.Game.User
{
    class NetHuman : UserBase
    {
        public override UserMessage Update(int n, GameMain g, ScnGame G)
        {
            message.Reset();
            return message;
        }
    }
}
