/*
 * Unit tests for the game's support libraries: message routing, a finite state machine,
 * channel-filtered logging, the in-game log console and its mailed report, procedural meshes and a
 * vector helper. Tests that need the engine wrap themselves in a GameRun, which starts the host
 * and captures console output. Engine.Frame and Engine.Run then advance time so that delayed work
 * happens. The state machine and vector tests run without a GameRun.
 */
using System.Linq;
using netDumbster.smtp;
using UnityEngine;
using Welderix.Util;
using Xunit;

public class LibraryTests
{
	class Ping : Message { }
	/// <summary>
	/// LoudPing derives from Ping, so one LoudPing message is expected to reach the handlers of
	/// both types.
	/// </summary>
	class LoudPing : Ping { }

	[Fact]
	public void MessageRouterDeliversToTypeAndBaseTypesNowAndLater()
	{
		using (new GameRun())
		{
			var heard = new System.Collections.Generic.List<string>();
			var handler = new MessageRouter.Handler();
			handler.AddHandler<Ping>(m => heard.Add("ping:" + m.GetType().Name));
			handler.AddHandler<LoudPing>(m => heard.Add("loud"));

			MessageRouter.Instance.SendMessage(new LoudPing());
			// The expected order puts the handler for the message's own type before the base-type
			// handler.
			Assert.Equal(new[] { "loud", "ping:LoudPing" }, heard);

			heard.Clear();
			var late = new Ping();
			// late is held for the Update stage with a 0.5 s delay, and nextFrames for LateUpdate
			// with a 3-frame delay, so neither may arrive on the first frame.
			late.header.deliveryStage = Message.DeliveryStage.Update;
			late.header.deliveryTime = 0.5f;
			var nextFrames = new Ping();
			nextFrames.header.deliveryStage = Message.DeliveryStage.LateUpdate;
			nextFrames.header.deliveryFrame = 3;
			MessageRouter.Instance.SendMessage(late);
			MessageRouter.Instance.SendMessage(nextFrames);
			Engine.Frame();
			Assert.Empty(heard);
			Engine.Run(0.1f);
			// Only one has arrived after 0.1 s more; late asks for 0.5 s, so it cannot be the one.
			Assert.Equal(new[] { "ping:Ping" }, heard);
			Engine.Run(0.5f);
			// After another 0.5 s the time-delayed message has been delivered as well.
			Assert.Equal(2, heard.Count);
			// Unregisters the handlers, so later messages sent through the router stop reaching
			// the captured list.
			handler.RemoveAll();
		}
	}

	/// <summary>
	/// None is the sentinel that DoorState.Transition reads as "stay in the current state".
	/// </summary>
	enum Door { None, Closed, Open, Alarm }

	/// <summary>
	/// Each callback appends to the owner list, which is what the assertions compare.
	/// </summary>
	class DoorState : FSMState<System.Collections.Generic.List<string>, Door>
	{
		public Door Next = Door.None;
		public TransitionType How = TransitionType.TRANS_NORMAL;
		public override void Enter() { Owner.Add("enter " + State); }
		public override void Execute() { Owner.Add("run " + State); }
		public override void Exit() { Owner.Add("exit " + State); }
		public override Door Transition(out TransitionType type)
		{
			type = How;
			// Next is used once and then reset, so the following Execute keeps the same state
			// unless a test sets Next again.
			Door next = Next == Door.None ? State : Next;
			Next = Door.None;
			return next;
		}
	}

	[Fact]
	public void FiniteStateMachineEntersRunsTransitionsPushesAndPops()
	{
		var log = new System.Collections.Generic.List<string>();
		var fsm = new FiniteStateMachine<System.Collections.Generic.List<string>, Door>(log);
		var closed = new DoorState();
		var open = new DoorState();
		var alarm = new DoorState();
		fsm.AddState(Door.Closed, closed);
		fsm.AddState(Door.Open, open);
		fsm.AddState(Door.Alarm, alarm);
		fsm.Configure(Door.Closed, Door.None);
		fsm.Enter();
		closed.Next = Door.Open;
		fsm.Execute();
		// Enter logs "enter Closed". Execute then takes the pending transition before running, so
		// the new state, Open, runs within the same call.
		Assert.Equal(new[] { "enter Closed", "exit Closed", "enter Open", "run Open" }, log);

		log.Clear();
		open.Next = Door.Alarm;
		open.How = TransitionType.TRANS_INTERRUPT;
		fsm.Execute();
		alarm.Next = Door.Closed;
		alarm.How = TransitionType.TRANS_INTERRUPT_COMPLETE;
		fsm.Execute();
		// The interrupt leaves Open for Alarm. The complete transition then returns to Open, the
		// state that was interrupted, and ignores the Closed that alarm.Next asked for, so Open
		// ends as the state.
		Assert.Equal(new[] { "exit Open", "enter Alarm", "run Alarm", "exit Alarm", "enter Open", "run Open" }, log);
		Assert.Equal(Door.Open, fsm.State);
	}

	[Fact]
	public void DebugLogsOnlyOnActiveChannels()
	{
		using (var run = new GameRun())
		{
			// ActiveChannels is static, so the old mask is saved here and restored before the
			// asserts to keep other tests' logging unchanged.
			int before = Welderix.Util.Debug.ActiveChannels;
			Welderix.Util.Debug.ActiveChannels = (int)(Welderix.Util.Debug.Channel.UI | Welderix.Util.Debug.Channel.Combat);
			Welderix.Util.Debug.Log("shown on UI", Welderix.Util.Debug.Channel.UI);
			Welderix.Util.Debug.Log("hidden on Server", Welderix.Util.Debug.Channel.Server);
			// A call with no channel is expected to stay hidden as well while only UI and Combat
			// are active.
			Welderix.Util.Debug.Log("hidden on Error");
			Welderix.Util.Debug.ActiveChannels = before;
			Assert.Contains("shown on UI", run.Output);
			Assert.DoesNotContain("hidden", run.Output);
		}
	}

	[Fact]
	public void ConsoleCapturesOpensOnErrorClearsCollapsesAndMailsTheLog()
	{
		// A local fake SMTP server receives the report; its port is handed to the host through the
		// variables below.
		using (var smtp = SimpleSmtpServer.Start())
		{
			// The report's mail server, as a user sets it for the host.
			System.Environment.SetEnvironmentVariable("SMTP_HOST", "127.0.0.1");
			System.Environment.SetEnvironmentVariable("SMTP_PORT", smtp.Configuration.Port.ToString());
			using (var run = new GameRun())
			{
				// The variables are cleared as soon as the host has started, so no later run picks
				// them up.
				System.Environment.SetEnvironmentVariable("SMTP_HOST", null);
				System.Environment.SetEnvironmentVariable("SMTP_PORT", null);

				run.Do("key BackQuote");
				UnityEngine.Debug.Log("first line");
				// BackQuote has opened the console. Clear is pressed through its GUI, and the
				// short wait lets a frame redraw Engine.GUITexts.
				run.Do("gui Clear", "wait 0.02");
				Assert.DoesNotContain("first line", Engine.GUITexts);
				UnityEngine.Debug.Log("twice");
				UnityEngine.Debug.Log("twice");
				run.Do("gui Collapse", "wait 0.02");
				// With Collapse on, the two identical lines are shown once.
				Assert.Single(Engine.GUITexts, t => t == "twice");

				run.Do("key BackQuote");
				// A second BackQuote closes the console, so nothing is drawn.
				Assert.Empty(Engine.GUITexts);
				UnityEngine.Debug.LogError("it broke");
				run.Do("wait 0.1");
				// An error reopens the closed console with the message shown.
				Assert.Contains("it broke", Engine.GUITexts);

				run.Do("gui Send Report");
				Assert.True(Engine.QuitRequested);
				var mail = smtp.ReceivedEmail.Single();
				var message = MimeKit.MimeMessage.Load(new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes(mail.Data)));
				var log = new System.IO.MemoryStream();
				((MimeKit.MimePart)message.Attachments.Single()).Content.DecodeTo(log);
				// The mailed attachment holds both "twice" entries, each followed by a blank line,
				// so Collapse changes only what is displayed.
				Assert.Contains("twice\n\ntwice\n\nit broke", System.Text.Encoding.ASCII.GetString(log.ToArray()));
			}
		}
	}

	/// <summary>
	/// Makes a persistent object whose MeshFilter holds an empty Mesh before T is added, then runs
	/// one frame so T can fill that same Mesh, which is returned.
	/// </summary>
	static Mesh Build<T>(System.Action<T> setup) where T : MonoBehaviour
	{
		var go = new GameObject(typeof(T).Name);
		Object.DontDestroyOnLoad(go);
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		setup(go.AddComponent<T>());
		Engine.Frame();
		return go.GetComponent<MeshFilter>().sharedMesh;
	}

	[Fact]
	public void PrimitiveEngineBuildsEachMeshFromItsParameters()
	{
		using (new GameRun())
		{
			PrimitiveEngine.Cube cubeShape = null;
			var cube = Build<PrimitiveEngine.Cube>(c => { cubeShape = c; c.WidthSegments = 2; c.HeightSegments = 3; c.DepthSegments = 1; });
			// With width 2, height 3 and depth 1 segments, the face grids have 3×4, 3×2 and 4×2
			// vertices, each face appearing twice: 2×26 = 52. Each quad is two triangles of three
			// indices: 2×2×11×3 = 132.
			Assert.Equal(2 * (3 * 4 + 3 * 2 + 4 * 2), cube.vertices.Length);
			Assert.Equal(2 * 2 * (2 * 3 + 2 * 1 + 3 * 1) * 3, cube.triangles.Length);
			Assert.All(cube.uv, uv => Assert.True(uv.x <= 1f && uv.y <= 1f));
			cubeShape.HeightSegments = 1;
			Engine.Frame();
			// Changing a parameter and running a frame rebuilds into the same Mesh object. With
			// height 1 this gives 2×(6+6+4) = 32 vertices.
			Assert.Equal(2 * (3 * 2 + 3 * 2 + 2 * 2), cube.vertices.Length);
			var sphere = Build<PrimitiveEngine.Sphere>(s => { s.LatitudeSegments = 8; s.LongitudeSegments = 16; });
			// Two pole vertices plus 7 inner rings of 16 give 114. The caps take 2×16 triangles
			// and the 6 bands between rings 6×16×2, so 224 triangles, or 672 indices.
			Assert.Equal(1 + 7 * 16 + 1, sphere.vertices.Length);
			Assert.Equal((2 * 16 + 6 * 16 * 2) * 3, sphere.triangles.Length);
			var plane = Build<PrimitiveEngine.Plane>(p => { p.WidthSegments = 4; p.LengthSegments = 3; });
			// A 4×3 plane has a 5×4 vertex grid and 12 quads of two triangles each.
			Assert.Equal(5 * 4, plane.vertices.Length);
			Assert.Equal(4 * 3 * 2 * 3, plane.triangles.Length);
			PrimitiveEngine.Torus torusShape = null;
			var torus = Build<PrimitiveEngine.Torus>(t => torusShape = t);
			// The default torus gives 30×12 = 360 vertices, one per segment and ring with no seam
			// copies; 24 segments and 8 rings give 192.
			Assert.Equal(30 * 12, torus.vertices.Length);
			torusShape.NumSegments = 24;
			torusShape.NumRings = 8;
			Engine.Frame();
			Assert.Equal(24 * 8, torus.vertices.Length);
			Assert.Equal(24 * 8 * 2 * 3, torus.triangles.Length);
			PrimitiveEngine.Cylinder cylinderShape = null;
			var cylinder = Build<PrimitiveEngine.Cylinder>(c => { cylinderShape = c; c.HeightSegments = 2; c.RingSegments = 16; });
			// Cap centre, cap rim, three side rings for two height segments, the other rim and the
			// other centre: 1+16+48+16+1 = 82. The two caps give 16 triangles each and the sides
			// 2×16×2.
			Assert.Equal(1 + 16 + 3 * 16 + 16 + 1, cylinder.vertices.Length);
			Assert.Equal((16 + 2 * 16 * 2 + 16) * 3, cylinder.triangles.Length);
			cylinderShape.RingSegments = 12;
			Engine.Frame();
			// With 12 ring segments the same layout gives 1+12+36+12+1 = 62.
			Assert.Equal(1 + 12 + 3 * 12 + 12 + 1, cylinder.vertices.Length);
		}
	}

	[Fact]
	public void RotateToPlaneKeepsLengthInThePlaneEvenAlongTheNormal()
	{
		// A vector lying along the normal is the edge case here. The result must still be
		// perpendicular to it and keep length 2, checked to four decimal places.
		Vector3 v = MathUtil.RotateToPlane(Vector3.up * 2f, Vector3.up);
		Assert.Equal(0f, Vector3.Dot(v, Vector3.up));
		Assert.Equal(2f, v.magnitude, 4);
	}
}
