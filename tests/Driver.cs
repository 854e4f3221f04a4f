using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RighteousAxe.Tests
{
	/// <summary>
	/// A game session for one test: MyGame created and run as Program.Main does, with a component
	/// that plays a scenario from Scenarios, a method that yields the game seconds to wait.
	/// Run as `dotnet Game.Tests.dll NAME`; the exit code is 0 when the scenario passed.
	/// </summary>
	public class Driver : DrawableGameComponent
	{
		public static MyGame Game1;
		public static double Now;
		public static long Frames;
		public static bool ExpectExit;
		IEnumerator<float> steps;
		double resumeAt;
		bool finished;

		Driver(MyGame game, IEnumerable<float> scenario) : base(game)
		{
			steps = scenario.GetEnumerator();
		}

		public static int Main(string[] args)
		{
			MethodInfo scenario = typeof(Scenarios).GetMethod(args[0]);
			if (args.Length > 1 && args[1] == "fresh")
			{
				IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(HighScoreData.FILENAME);
			}
			Driver driver;
			using (MyGame game = new MyGame())
			{
				Game1 = game;
				driver = new Driver(game, (IEnumerable<float>)scenario.Invoke(null, null));
				game.Components.Add(driver);
				game.Run();
			}
			Console.WriteLine(driver.finished ? "scenario finished" : "game ended");
			return driver.finished || ExpectExit ? 0 : 1;
		}

		public override void Update(GameTime gameTime)
		{
			Now = gameTime.TotalGameTime.TotalSeconds;
			if (finished || Now < resumeAt)
				return;
			if (steps.MoveNext())
				resumeAt = Now + steps.Current;
			else
			{
				finished = true;
				Game.Exit();
			}
		}

		public override void Draw(GameTime gameTime)
		{
			Frames++;
		}

		// =========================  scenario helpers  ===========================//

		/// <summary>
		/// A bound of the given game seconds from now, which tells when it has passed. A bound on
		/// work MonoGame does once a frame (loading, or reading the pad for each shot) also lasts
		/// until 60 frames have been drawn for each of those seconds: a busy machine draws fewer
		/// frames, running several updates in each.
		/// </summary>
		public static Func<bool> Deadline(double seconds, bool perFrame = true)
		{
			double end = Now + seconds;
			long endFrame = perFrame ? Frames + (long)(seconds * 60) : 0;
			return () => Now > end && Frames > endFrame;
		}

		public static IEnumerable<float> Until(Func<bool> condition, double seconds, string what, bool loading = false)
		{
			Func<bool> late = Deadline(seconds, loading);
			while (!condition())
			{
				if (late())
					throw new Exception("timed out waiting for " + what);
				yield return 0;
			}
		}

		public static void Check(bool condition, string what)
		{
			if (!condition)
				throw new Exception("check failed: " + what);
			Console.WriteLine("ok: " + what);
		}

		/// <summary>
		/// Reads or writes a field or property of any member, public or not, of an object or, given
		/// a Type, of its static members.
		/// </summary>
		public static T Get<T>(object owner, string name)
		{
			MemberInfo member = Member(owner, name);
			object target = owner is Type ? null : owner;
			return (T)(member is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)member).GetValue(target));
		}

		public static void Set(object owner, string name, object value)
		{
			MemberInfo member = Member(owner, name);
			object target = owner is Type ? null : owner;
			if (member is FieldInfo f) f.SetValue(target, value);
			else ((PropertyInfo)member).SetValue(target, value);
		}

		public static object Call(object owner, string name, params object[] args)
		{
			return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(owner, args);
		}

		static MemberInfo Member(object owner, string name)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type type = owner as Type ?? owner.GetType(); type != null; type = type.BaseType)
			{
				MemberInfo member = (MemberInfo)type.GetField(name, all) ?? type.GetProperty(name, all);
				if (member != null)
					return member;
			}
			throw new MissingMemberException(owner.ToString(), name);
		}
	}

	/// <summary>
	/// The stand-in game controller: SDL's virtual game controller, made through the SDL library
	/// that MonoGame loaded. Attach it from Update while Game.Run is going.
	/// </summary>
	public unsafe class Pad
	{
		static readonly Buttons[] sdlButtons = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton,
			Buttons.Start, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
			Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
		public const int LeftY = 1;
		static int numPads;
		readonly IntPtr joystick;
		readonly PlayerIndex index;

		public Pad()
		{
			index = (PlayerIndex)numPads++;
			var attach = (delegate* unmanaged[Cdecl]<int, int, int, int, int>)Export("SDL_JoystickAttachVirtual");
			var open = (delegate* unmanaged[Cdecl]<int, IntPtr>)Export("SDL_JoystickOpen");
			joystick = open(attach(1, 6, 15, 0));
		}

		public void Hold(Buttons button, bool down)
		{
			var set = (delegate* unmanaged[Cdecl]<IntPtr, int, byte, int>)Export("SDL_JoystickSetVirtualButton");
			set(joystick, Array.IndexOf(sdlButtons, button), (byte)(down ? 1 : 0));
		}

		public void Axis(int axis, short value)
		{
			var set = (delegate* unmanaged[Cdecl]<IntPtr, int, short, int>)Export("SDL_JoystickSetVirtualAxis");
			set(joystick, axis, value);
		}

		/// <summary>
		/// Presses a button and waits until the game has read it down (MonoGame reads the pad once
		/// a tick, and a slow tick runs several updates).
		/// </summary>
		public IEnumerable<float> Press(Buttons button)
		{
			Hold(button, true);
			while (!GamePad.GetState(index).IsButtonDown(button))
				yield return 0;
			yield return 0;
		}

		public IEnumerable<float> Release(Buttons button)
		{
			Hold(button, false);
			while (GamePad.GetState(index).IsButtonDown(button))
				yield return 0;
			yield return 0;
		}

		public IEnumerable<float> Tap(Buttons button)
		{
			foreach (var w in Press(button)) yield return w;
			foreach (var w in Release(button)) yield return w;
		}

		/// <summary>
		/// Sends the game window the event a window gets when it loses the focus.
		/// </summary>
		public static void LoseFocus(Game game)
		{
			var windowId = (delegate* unmanaged[Cdecl]<IntPtr, uint>)Export("SDL_GetWindowID");
			var push = (delegate* unmanaged[Cdecl]<byte*, int>)Export("SDL_PushEvent");
			byte* sdlEvent = stackalloc byte[56];
			new Span<byte>(sdlEvent, 56).Clear();
			*(uint*)sdlEvent = 0x200;                                 // SDL_WINDOWEVENT
			*(uint*)(sdlEvent + 8) = windowId(game.Window.Handle);
			sdlEvent[12] = 13;                                        // SDL_WINDOWEVENT_FOCUS_LOST
			push(sdlEvent);
		}

		static IntPtr Export(string name)
		{
			Type sdl = typeof(Game).Assembly.GetType("Sdl");
			return NativeLibrary.GetExport(Driver.Get<IntPtr>(sdl, "NativeLibrary"), name);
		}
	}
}
