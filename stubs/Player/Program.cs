// Stand-in for the Unity player executable: loads the game assembly, runs its
// [RuntimeInitializeOnLoadMethod]s in Unity's order, loads the first scene (MainMenu) and runs the
// frame loop until Application.Quit(). Command-line flags pass through to the game untouched;
// -batchmode sets Application.isBatchMode, as in Unity.
using System.Reflection;
using UnityEngine;

PlayerLoopRunner.Boot(Assembly.Load("LastLie"), "MainMenu");
return PlayerLoopRunner.Run();
