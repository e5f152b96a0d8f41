/*
 * Plain data holders: a wind speed with a rightward flag, and a time speed.
 */
using System;

namespace MM25D
{
    public class Wind
    {
        public float Speed;
        public Boolean right;
    }

    public class Time
    {
        public float Speed;
    }
}
