/*
 * Builds three icon folder paths by appending subfolders to one package root, so changing the root
 * moves all of them.
 */
using UnityEngine;

namespace Unity.U2D.Physics
{
    // Editor-icon path constants.
    internal static class PhysicsIcons
    {
        public const string IconPath      = "Packages/com.unity.2d.physics/Editor/Icons/";
        public const string ComponentIconPath  = IconPath + "Component/";
        public const string AssetIconPath      = IconPath + "Asset/";
        public const string ToolIconPath       = IconPath + "Tool/";
    }
}
