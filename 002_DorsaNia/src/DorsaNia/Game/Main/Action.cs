/*
 * Byte-sized action kinds: none, move, attack, build and get.
 */
using System;

namespace DorsaNia.Game.Main
{
    class Action
    {
        public enum Type:byte
        {
            None = 0,
            Move = 1,
            Attack = 2,
            Build = 3,
            Get = 4,
        }
    }
}
