using UnityEngine;

namespace Tangle.App.RealtimeMovement.Unity.Normcore
{
    /// <summary>
    /// A snapshot of an object's movement state at a given time.
    /// </summary>
    public class MovementSnapshot
    {
        /// <summary>
        /// The time stamp of this movement state.
        /// </summary>
        public double timeStamp { get; }

        /// <summary>
        /// The position of the object.
        /// </summary>
        public Vector3 position { get; }
        /// <summary>
        /// Both fields are get-only and set only here, so a snapshot never changes after
        /// construction; record a new one for each update instead.
        /// </summary>
        public MovementSnapshot(double timeStamp, Vector3 position)
        {
            this.timeStamp = timeStamp;
            this.position = position;
        }
    }
}
