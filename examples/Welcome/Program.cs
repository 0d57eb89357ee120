// Does the editor's part for 001: creates the welcome asset, reads its help link and opens the 2D landing page.
using System;
using System.Reflection;
using UnityEngine;
using Unity.U2D.Welcome;

var asset = ScriptableObject.CreateInstance<Welcome2DScript>();
var help = asset.GetType().GetCustomAttribute<HelpURLAttribute>();
Console.WriteLine($"Help link of {asset.GetType().Name}: {help.URL}");
Welcome2DScript.Open2DLandingPage();
