/*
 * Shares one lazily created Random. NextFloat scales NextDouble's [0, 1) value, so NextFloat(2, 5)
 * with 0.5 gives 3.5.
 */
using System;

namespace RighteousAxe
{
    class Randomizer
    {
        static private Random instance;

        static public Random Instance
        {
            get
            {
                if(instance == null)
                    instance = new Random();
                return instance;
            }
        }

        static public float NextFloat(float min, float max)
        {
            return (float)Instance.NextDouble() * (max - min) + min;
        }
    }
}
