/*
 * Declares three modes, Twist, Flat and TwistInverse, numbered 0, 1 and 2 by default.
 */
using UnityEngine;

namespace QuaroNor.UI
{
    public enum TwistMode
    {
        Twist,
        Flat,
        TwistInverse
    }
}
