/*
 * Pairs of parallel lists holding names and float damage values.
 */
using System.Collections.Generic;


namespace DorsaNia.Game.Main
{
    public class Bonus
    {
        public List<string> name = new List<string>();
        public List<float> damage = new List<float>();
        public Bonus() { }
    }
}
