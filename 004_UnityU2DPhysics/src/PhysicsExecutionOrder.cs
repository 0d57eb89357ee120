/*
 * Ten consecutive values from -10000 to -9991 run physics scripts very early, lower first. The
 * order is simulation, pose, area, then constraint, each with an After slot for scripts that
 * depend on it.
 */
namespace Unity.U2D.Physics
{
    // Execution-order slots for Physics components.
    public static class PhysicsExecutionOrder
    {
        public const int First = -10000;
        public const int Simulation = -9999;
        public const int AfterSimulation = -9998;
        public const int Pose = -9997;
        public const int AfterPose = -9996;
        public const int Area = -9995;
        public const int AfterArea = -9994;
        public const int Constraint = -9993;
        public const int AfterConstraint = -9992;
        public const int Last = -9991;
    }
}
