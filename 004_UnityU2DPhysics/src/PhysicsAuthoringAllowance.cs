/*
 * Holds one static flag set of editable targets; Allows checks a target against it only in play.
 */
using System;
using UnityEngine;

namespace Unity.U2D.Physics
{
    // Gates definition edits during play. Edit mode always allows; in play only the
    // currently allowed targets may be edited.
    internal static class PhysicsAuthoringAllowance
    {
        [Flags]
        internal enum Targets
        {
            None = 0,
            Area = 1 << 0,
            Pose = 1 << 1,
            Constraint = 1 << 2,
        }

        /// <summary>
        /// All three targets start allowed. The field is exempt from automatic statics cleanup, so
        /// a value set through SetAllowed stays until it is set again.
        /// </summary>
        [Unity.Scripting.LifecycleManagement.NoAutoStaticsCleanup] static Targets s_Allowed = Targets.Area | Targets.Pose | Targets.Constraint;

        /// <summary>
        /// Example: after SetAllowed(Targets.Area), Allows(Targets.Pose) is false in play and true
        /// in edit mode.
        /// </summary>
        internal static bool Allows(Targets target) => !Application.isPlaying || (s_Allowed & target) != 0;

        internal static void SetAllowed(Targets targets) => s_Allowed = targets;
    }
}
