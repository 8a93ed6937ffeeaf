using System;
using System.Reflection;
using UnityEngine;

// The engine stand-in and the game keep their state in statics: the tests run one at a time, each from a fresh engine and
// the game's start-of-session flags and server settings, whatever test class ran before (xunit runs the classes in a random order).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: FreshGame]

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class FreshGameAttribute : Xunit.Sdk.BeforeAfterTestAttribute
{
	public override void Before(MethodInfo methodUnderTest)
	{
		Engine.Reset();
		Global.Reset();
		ServerConfig.Init();   // as the splash screen does first
	}
}
