/*
 * End-to-end tests that build a scene on the Host, feed it input lines such as "click Start",
 * "frames 30" or "move x y", and check the printed screen, scene objects and recorded analytics
 * events. AppTest holds the shared steps: Load resets the Host and builds a scene, Run sends
 * lines, Print returns the output of one print command, and MoveTo turns a world point into the
 * pixel where the main camera shows it. StoriesTests walk the offline stories scene over a
 * trajectory folder that Trajectories records once. NetworkTests start a ServerProcess and reach
 * it through discovery. Both test classes join the "Host" collection, so xUnit runs their tests
 * one at a time against the Host's static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Example;
using Simbox.Assets.NanoSimbox.Simbox.Visualisers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Every test class marked [Collection("Host")] shares this definition and one Trajectories
    /// instance. xUnit runs tests in a single collection sequentially, which matters because Host,
    /// Time.frameCount and the analytics list are static.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<Trajectories>
    {
    }

    /// <summary>
    /// A folder holding ethanol.traj, recorded once from the stand-in server.
    /// </summary>
    public sealed class Trajectories
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so the folder already exists when
        /// Record writes into it.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory().FullName;

        public Trajectories()
        {
            // The recording is made once for the whole collection rather than per test, because
            // the fixture is built a single time.
            ServerProcess.Record(Path.Combine(Folder, "ethanol.traj"), 60);
        }
    }

    /// <summary>
    /// Drives a scene on the host in-process, line by line as a user types them.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// One writer lives for each test instance. Load hands it to Host.Output, and Print drains
        /// it.
        /// </summary>
        private readonly LockedWriter output = new LockedWriter();

        /// <summary>
        /// A writer that the host's threads can share with the test.
        /// </summary>
        private sealed class LockedWriter : StringWriter
        {
            /// <summary>
            /// Each Write overload overridden here takes the same lock as Take. Text written from
            /// another thread therefore lands either wholly before a Take or wholly after it.
            /// </summary>
            public override void Write(char value)
            {
                lock (this)
                {
                    base.Write(value);
                }
            }

            public override void Write(string value)
            {
                lock (this)
                {
                    base.Write(value);
                }
            }

            public override void Write(char[] buffer, int index, int count)
            {
                lock (this)
                {
                    base.Write(buffer, index, count);
                }
            }

            /// <summary>
            /// Reading and clearing happen under one lock. A write between ToString and Clear would
            /// otherwise be erased without ever being returned.
            /// </summary>
            public string Take()
            {
                lock (this)
                {
                    string text = ToString();
                    GetStringBuilder().Clear();
                    return text;
                }
            }
        }

        protected void Load(Action build, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
        {
            // Output and Platform are set after Reset and before LoadScene, so the build runs with
            // this test's writer and the requested platform. The default, LinuxPlayer, is what
            // PlatformOnlyObjectsAndBillboards contrasts with WindowsPlayer.
            Host.Reset();
            Host.Output = output;
            Host.Platform = platform;
            Host.LoadScene(build);
        }

        protected static void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                // Lines run in order, each to completion, before the next is sent. "frames N" is
                // what advances time between them.
                Host.Execute(line);
            }
        }

        /// <summary>
        /// The printed screen: one line per active object.
        /// </summary>
        protected string Print()
        {
            // Anything already written by earlier lines is discarded first, so the result holds
            // only what the print command wrote.
            output.Take();
            Host.Execute("print");
            return output.Take();
        }

        protected static T Find<T>(string name) where T : Component
        {
            // First throws InvalidOperationException when no component of type T has that name,
            // which fails the test at the lookup rather than later.
            return Object.FindObjectsOfType<T>().First(c => c.name == name);
        }

        protected static Vector3 Atom(int index)
        {
            // Reads the live position of particle index in the first entry of atomParticles, so it
            // reflects playback or server updates at the moment of the call.
            return Find<PlaybackInterpolateParticles>("Interpolation").atomParticles[0][index].position;
        }

        /// <summary>
        /// Moves the pointer over a world point, as the main camera shows it.
        /// </summary>
        protected static void MoveTo(Vector3 world)
        {
            Camera camera = Camera.main;
            // This inverts Camera.ScreenPointToRay. The point is taken into camera space, and its
            // x and y are divided by depth and by the frustum's half-extents to give viewport
            // fractions from 0 to 1.
            Vector3 local = Quaternion.Inverse(camera.transform.rotation) * (world - camera.transform.position);
            float tan = MathF.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = camera.rect.width * Screen.width / (camera.rect.height * Screen.height);
            // For example, a point straight ahead of the camera has local x and y of 0, which
            // gives x = y = 0.5. With the full-screen rect (0, 0, 1, 1) that becomes "move 640
            // 360" on the 1280 by 720 screen.
            float x = (local.x / (local.z * tan * aspect) + 1) / 2, y = (local.y / (local.z * tan) + 1) / 2;
            // FormattableString.Invariant keeps a decimal point in the numbers whatever the test
            // machine's culture. The single frame lets the scene see the pointer over the point
            // before anything else happens.
            Run(FormattableString.Invariant($"move {(camera.rect.x + x * camera.rect.width) * Screen.width} {(camera.rect.y + y * camera.rect.height) * Screen.height}"), "frames 1");
        }

        protected static void ClickOn(Vector3 world)
        {
            MoveTo(world);
            // A frame after press and after release gives the scene one update in each pointer
            // state.
            Run("press", "frames 1", "release", "frames 1");
        }

        protected static string[] Analytics()
        {
            // Event names come back in the order they were recorded. Tests compare whole sequences
            // or use Distinct where an event may repeat.
            return Host.AnalyticsEvents.Select(e => e.Name).ToArray();
        }

        public void Dispose()
        {
            // xUnit disposes each test class instance after its test, so the Host is cleared
            // before the next test in the collection loads.
            Host.Reset();
        }
    }

    [Collection("Host")]
    public class StoriesTests : AppTest
    {
        private readonly Trajectories trajectories;

        public StoriesTests(Trajectories trajectories)
        {
            this.trajectories = trajectories;
        }

        private void LoadStories(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
        {
            Load(() => StoriesScene.Build(trajectories.Folder), platform);
            // One frame lets the freshly built scene update once before the test inspects or
            // clicks it.
            Run("frames 1");
        }

        private void EnterStory()
        {
            LoadStories();
            // The 45 frames after picking Ethanol give the playback time to start. The tests that
            // use this helper then expect 9 atoms, 8 bonds and a populated story panel.
            Run("click Start", "frames 2", "click Enter Alcohols", "frames 2", "click Ethanol", "frames 45");
        }

        [Fact]
        public void LandingPageLeadsToTopicSelection()
        {
            LoadStories();
            Assert.Contains("Landing Page", Print());

            Run("click Start", "frames 30");
            string screen = Print();
            Assert.DoesNotContain("Landing Page", screen);
            Assert.Contains("Topic Select HUD", screen);
            Assert.Equal(new[] { "Enter Landing Page" }, Analytics());
        }

        [Fact]
        public void TopicSelectionCameraFliesInThenZoomsAndSwipesBetweenTopics()
        {
            LoadStories();
            Run("click Start", "frames 160");
            Transform camera = Find<Camera>("Topic Camera").transform;
            Assert.True(Vector3.Distance(camera.position, Find<Transform>("App Start Mid Point").position) < 0.01f);

            Run("scroll 1", "frames 40");
            Vector3 second = Find<Transform>("Topic Solvents").position;
            Assert.True(Vector3.Distance(camera.position, Find<Transform>("Topic Alcohols").position) < Vector3.Distance(camera.position, second));

            // A press at x 900 dragged to x 100 is a leftward swipe of 800 pixels. The following
            // 40 frames let the camera settle near the next topic.
            Run("move 900 300", "frames 1", "press", "frames 1", "move 100 300", "frames 1", "release", "frames 40");
            Assert.True(Vector3.Distance(camera.position, second) < 10.01f);
        }

        [Fact]
        public void EnterAndExitATopic()
        {
            LoadStories();
            Run("click Start", "frames 2", "click Enter Alcohols", "frames 40");
            string screen = Print();
            Assert.Contains("Topic Name text=\"Alcohols\"", screen);
            Assert.Contains("Hydroxyl Group", screen);
            Assert.Contains("Enter Topic", Analytics());

            Run("click Back", "frames 40");
            screen = Print();
            Assert.DoesNotContain("Topic HUD", screen);
            Assert.DoesNotContain("Hydroxyl Group", screen);
        }

        [Fact]
        public void PickingAStoryPlaysItsMoleculeAndFillsTheStoryPanel()
        {
            EnterStory();
            string screen = Print();

            Assert.Contains("Atoms(Clone) particles=9", screen);
            Assert.Contains("Bonds(Clone) particles=8", screen);
            Assert.Contains("Molecule Title Text text=\"Ethanol\"", screen);
            Assert.Contains("Context Text text=\"Ethanol is a liquid at room temperature.\"", screen);
            Assert.Contains("Bonds</size></b>", screen);
            Assert.True(Find<Simulation>("Simulation").history.Count > 20);
        }

        [Fact]
        public void ClickingAnAtomSelectsItsElement()
        {
            EnterStory();
            // Index 2 is the atom these tests expect to be oxygen. Clicking its projected screen
            // point should select it alone.
            ClickOn(Atom(2));

            Assert.Contains("Selection Text text=\"Oxygen\"", Print());
            Assert.Equal(new[] { 2 }, Find<PlaybackInterpolateParticles>("Interpolation").Selection);
            Assert.Contains(Host.AnalyticsEvents, e => e.Name == "Select Element" && (string)e.Parameters["Element"] == "Oxygen");
        }

        [Fact]
        public void StoryLinksSelectTheirElementOrNamedGroup()
        {
            EnterStory();
            var interpolation = Find<PlaybackInterpolateParticles>("Interpolation");

            // TMP_TextUtilities.FindIntersectingLink compares the x of 15 with each link's span of
            // visible characters, so this clicks the link that covers character 15. At 30 it hits
            // a later link, which selects the hydroxyl group, atoms 2 and 8.
            Run("click Story Text 15");
            Assert.Equal(new[] { 2 }, interpolation.Selection);

            Run("click Story Text 30", "frames 1");
            Assert.Equal(new[] { 2, 8 }, interpolation.Selection.OrderBy(i => i));
            Assert.Contains("Selection Text text=\"hydroxyl group\"", Print());
            Assert.Contains("Selected Atoms particles=2", Print());
        }

        [Fact]
        public void HighlightTogglesSelectAnElementAndANamedGroup()
        {
            EnterStory();
            var interpolation = Find<PlaybackInterpolateParticles>("Interpolation");

            Run("click Highlight 0");
            Assert.Equal(new[] { 2 }, interpolation.Selection);
            Assert.Matches("Highlight 0 .*toggle=on", Print());

            Run("click Highlight 1");
            // Selection order is not what is under test, so it is sorted before comparing.
            Assert.Equal(new[] { 2, 8 }, interpolation.Selection.OrderBy(i => i));
            Assert.Equal(PlaybackInterpolateParticles.SelectionModeType.Group, interpolation.SelectionMode);
            string screen = Print();
            Assert.Contains("Highlight 0 toggle=off", screen);
            Assert.Contains("Highlight 1 toggle=on", screen);

            // Clicking the toggle that is already on turns it off and clears the selection to
            // null, not to an empty list.
            Run("click Highlight 1");
            Assert.Null(interpolation.Selection);
            Assert.Contains("Highlight 1 toggle=off", Print());
        }

        [Fact]
        public void AStoryLinkSwitchesTheOtherHighlightTogglesOff()
        {
            EnterStory();
            Run("click Highlight 1", "click Story Text 15");

            Assert.Equal(new[] { 2 }, Find<PlaybackInterpolateParticles>("Interpolation").Selection);
            Assert.Contains("Highlight 1 toggle=off", Print());
        }

        [Fact]
        public void RepeatingASelectionSaysNoAndCancelClearsIt()
        {
            EnterStory();
            // The second click repeats an identical selection. The test expects the "Sound Pop"
            // audio to play for it.
            Run("click Story Text 15", "click Story Text 15");
            Assert.Contains("Sound Pop audio=1 plays", Print());

            // Each way of selecting, by link, element toggle and group toggle, must be cleared by
            // the same Cancel Selection button. No toggle may stay on afterwards.
            foreach (string select in new[] { "click Story Text 15", "click Highlight 0", "click Highlight 1" })
            {
                Run(select, "click Cancel Selection");
                Assert.Null(Find<PlaybackInterpolateParticles>("Interpolation").Selection);
                string screen = Print();
                Assert.Contains("Selection Text text=\"Select an atom\"", screen);
                Assert.DoesNotContain("toggle=on image", screen);
            }
        }

        [Fact]
        public void AnalyticsRecordTheVisitorsChoicesAndTheSession()
        {
            EnterStory();
            Run("click Ball and Stick", "frames 10", "click Leave", "frames 2");

            // Distinct is used because the sequence is what is checked here; an event type may be
            // recorded more than once.
            Assert.Equal(new[] { "Enter Landing Page", "Enter Topic", "Set Renderer", "Molecule Session Ended" }, Analytics().Distinct());
            var session = Host.AnalyticsEvents.Single(e => e.Name == "Molecule Session Ended").Parameters;
            Assert.Equal("Ethanol", session["Molecule"]);
            Assert.True((float)session["Skeletal Duration"] > 0);
            Assert.Equal("Skeletal", Host.AnalyticsEvents.Single(e => e.Name == "Set Renderer").Parameters["Renderer"]);
        }

        [Fact]
        public void ClosingAStoryReportsItsSession()
        {
            EnterStory();
            // If the 50 arrives as the pointer x, Scrollbar.OnPointerClick turns it into value
            // 0.5. Closing then reports a scroll percent above zero.
            Run("click Scrollbar 50", "click Close Story");

            var story = Host.AnalyticsEvents.Single(e => e.Name == "Story Session").Parameters;
            Assert.Equal("Ethanol", story["Molecule"]);
            Assert.True((float)story["Scroll Percent"] > 0);
        }

        [Fact]
        public void BallAndStickAndSkeletalRendering()
        {
            EnterStory();
            Run("click Ball and Stick", "frames 2");
            string screen = Print();
            Assert.Equal(8, Regex.Matches(screen, "Bond Line\\(Clone\\) line=4").Count);
            Assert.DoesNotContain("Atoms(Clone)", screen);

            Run("click Ball and Stick", "frames 2");
            screen = Print();
            Assert.Contains("Atoms(Clone) particles=9", screen);
            Assert.DoesNotContain("Bond Line(Clone)", screen);
        }

        [Fact]
        public void CameraRotatesZoomsAndRecentres()
        {
            EnterStory();
            Transform pivot = Find<Transform>("Camera Pivot"), depth = Find<Transform>("Camera Depth");
            Quaternion rotation = pivot.localRotation;

            // A horizontal drag of 200 pixels, with two frames while the pointer is moved, should
            // turn the pivot's forward direction by more than 0.1 in length.
            Run("move 20 20", "frames 1", "press", "frames 1", "move 220 20", "frames 2", "release", "frames 1");
            Assert.True(Vector3.Distance(rotation * Vector3.forward, pivot.localRotation * Vector3.forward) > 0.1f);

            float distance = -depth.localPosition.z;
            Run("scroll 0.5", "frames 30");
            // The depth object's local z is negative, so its negation is the camera distance. A
            // scroll of 0.5 over 30 frames must bring it under 60% of the previous distance.
            Assert.True(-depth.localPosition.z < distance * 0.6f);

            Run("click Story Text 15", "frames 60");
            Assert.True(Vector3.Distance(pivot.localPosition, Atom(2)) < 0.03f);
        }

        [Fact]
        public void TimeSliderMovesThePlayback()
        {
            EnterStory();
            var rendering = Find<PlaybackRendering>("Rendering");

            // Slider.OnPointerClick maps a pointer x of 0 to Clamp01(0) = 0, which is minValue.
            // The playback therefore restarts from near its first frame.
            Run("click Time Slider 0");
            Assert.True(rendering.frame < 2);
            Run("frames 10");
            Assert.InRange(rendering.frame, 5, 15);
            // The pattern checks that the printed slider range starts at 0 and has a maximum whose
            // first digit is 1 to 9.
            Assert.Matches("Time Slider slider=[0-9.]+ \\[0\\.\\.[1-9]", Print());
        }

        [Fact]
        public void PlatformOnlyObjectsAndBillboards()
        {
            LoadStories();
            Assert.DoesNotContain("Windows Only", Print());
            Run("click Start", "frames 5");
            Transform sign = Find<Transform>("Sign"), camera = Find<Camera>("Topic Camera").transform;
            // A dot product above 0.999 means the sign's forward axis is within about 2.6 degrees
            // of the direction to the camera.
            Assert.True(Vector3.Dot(sign.forward, (camera.position - sign.position).normalized) > 0.999f);

            LoadStories(RuntimePlatform.WindowsPlayer);
            Assert.Contains("Windows Only", Print());
        }

        [Fact]
        public void LeavingTheSimulationReturnsToTheTopic()
        {
            EnterStory();
            Run("click Leave", "frames 5");
            string screen = Print();

            Assert.Contains("Topic HUD", screen);
            Assert.DoesNotContain("Molecule HUD", screen);
            Assert.DoesNotContain("Atoms(Clone)", screen);
        }

        [Fact]
        public void EscapeQuitsOnlyOutsideMoleculesAndTopics()
        {
            EnterStory();
            Run("keydown Escape", "frames 2", "keyup Escape");
            Assert.False(Host.QuitRequested);

            // Escape is tried again only after leaving both the molecule and the topic. At that
            // point it is expected to request quitting.
            Run("click Leave", "frames 5", "click Back", "frames 5", "keydown Escape", "frames 1");
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void EscapeQuitsFromTheLandingPage()
        {
            LoadStories();
            Run("keydown Escape", "frames 1");

            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void SelectingAnUnknownNameCancelsTheSelection()
        {
            EnterStory();
            Run("click Story Text 15");

            // A name matching no element or group must clear the selection set by the link click
            // above.
            Find<M4LControl>("M4L Control").Select("nothing");
            Assert.Null(Find<PlaybackInterpolateParticles>("Interpolation").Selection);
        }
    }

    [Collection("Host")]
    public class NetworkTests : AppTest
    {
        private ServerProcess EnterServer()
        {
            var server = new ServerProcess();
            Load(() => NetworkScene.Build(IPAddress.Loopback, server.DiscoveryPort));
            // Discovery runs on its own schedule, so frames are stepped and the screen reprinted
            // until the first server row appears.
            ServerProcess.WaitFor(() =>
            {
                Run("frames 1");
                return Print().Contains("Server 0");
            }, "the server listed");
            Run("click Select", "frames 30");
            // The server is returned undisposed. Each caller wraps it in using, so the process
            // stops when the test ends, including after a failed assertion.
            return server;
        }

        [Fact]
        public void DiscoverAndPickAServer()
        {
            // Picking the server leaves the selection screen. The test expects the same 9-atom
            // molecule as the offline story, now marked as networked.
            using (EnterServer())
            {
                string screen = Print();
                Assert.DoesNotContain("Server Selection", screen);
                Assert.Contains("Atoms(Clone) particles=9", screen);
                Assert.True(Find<Simulation>("Simulation").Networked);
            }
        }

        [Fact]
        public void ServerListDropsAServerThatStopsAnswering()
        {
            // No using block is placed here, because the test stops the server itself partway
            // through and then waits for the list to notice.
            var server = new ServerProcess();
            Load(() => NetworkScene.Build(IPAddress.Loopback, server.DiscoveryPort));
            ServerProcess.WaitFor(() =>
            {
                Run("frames 1");
                return Print().Contains("Address text=\"127.0.0.1:" + server.Port + "\"");
            }, "the server listed");

            server.Dispose();
            ServerProcess.WaitFor(() =>
            {
                Run("frames 1");
                return !Print().Contains("Server 0");
            }, "the server dropped");
        }

        [Fact]
        public void DraggingAnAtomPullsItOnTheServer()
        {
            using (EnterServer())
            {
                Vector3 start = Atom(2);
                MoveTo(start);
                Run("press", "frames 1");
                for (int step = 1; step <= 5; step++)
                {
                    // Five steps of 0.1 world units downward move the pointer 0.5 units below the
                    // atom's starting point in total. Two frames after each step give the pull
                    // time to act.
                    MoveTo(start + Vector3.down * 0.1f * step);
                    Run("frames 2");
                }

                Run("release", "frames 10");
                // Only a drop of more than 0.1 is required. The message prints both positions if
                // the assertion fails.
                Assert.True(Atom(2).y < start.y - 0.1f, start + " " + Atom(2));
            }
        }

        [Fact]
        public void SimulationBoxIsShownAndAdjusted()
        {
            using (EnterServer())
            {
                Assert.Contains("Desired Box", Print());
                float before = Volumes()[1];

                Run("click Box +", "frames 30");
                float[] after = Volumes();
                Assert.True(after[1] > before);
                // Equal to two decimal places means the current volume has caught up with the new
                // desired volume within 30 frames.
                Assert.Equal(after[1], after[0], 2);

                Find<BoundsVisualiser>("Simulation Box").AdjustControl(-1000, out float desired, out _);
                // A step of -1000 far exceeds the box size, and the desired value is expected to
                // stop at 0.01.
                Assert.Equal(0.01f, desired, 4);
            }
        }

        /// <summary>
        /// The box's current and desired volumes, as the HUD shows them.
        /// </summary>
        private float[] Volumes()
        {
            var match = Regex.Match(Print(), "Box Values text=\"Simulation Box: ([0-9.,]+) nm\\^3 \\(desired ([0-9.,]+)");
            // Thousands separators are stripped before parsing, so a printed "1,234.5" is read as
            // 1234.5. Index 0 is the current volume and index 1 the desired one.
            return new[] { float.Parse(match.Groups[1].Value.Replace(",", "")), float.Parse(match.Groups[2].Value.Replace(",", "")) };
        }
    }
}
