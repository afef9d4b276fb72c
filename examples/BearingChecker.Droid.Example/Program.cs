// Does Android's part for the app: starts its MainLauncher activity on the stand-in phone (stubs/Android),
// which reads one user command a line and prints the screen after each.
using System;
using Android.App;

AndroidHost.Run(typeof(BearingChecker.Droid.Setup).Assembly, Console.In, Console.Out);
