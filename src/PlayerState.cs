/*
 * Read-only snapshot of a player's movement: speed plus crouching, sprinting and just-landed
 * flags, all fixed when the struct is constructed.
 */
using UnityEngine;

namespace SharpGlass
{
    internal readonly struct PlayerState
    {
        public readonly float Speed;
        public readonly bool IsCrouching;
        public readonly bool IsSprinting;
        public readonly bool JustLanded;

        public PlayerState(float speed, bool isCrouching, bool isSprinting, bool justLanded)
        {
            Speed = speed;
            IsCrouching = isCrouching;
            IsSprinting = isSprinting;
            JustLanded = justLanded;
        }
    }
}
