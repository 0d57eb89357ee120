/*
 * Opens the 2D landing page in the browser, the same page the class's help link points to.
 */
using UnityEngine;

namespace Unity.U2D.Welcome
{
    /// <summary>
    /// This class opens a web page to give new users the landing page for 2D.
    /// </summary>
    [HelpURL("https://engine-vendor.example/features/2d")]
    class Welcome2DScript : ScriptableObject
    {
        public static void Open2DLandingPage()
        {
            // OpenURL passes the address to the operating system's default handler.
            Application.OpenURL("https://engine-vendor.example/features/2d");
        }
    }
}
