/*
 * Names three challenge-ending events; by default Remain5 is 0, Remain2 is 1 and Ended is 2.
 */
using UnityEngine;

namespace TapBattle
{
    public enum ChallengeEndingEventType
    {
        Remain5,
        Remain2,
        Ended
    }
}
