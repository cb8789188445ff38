using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneObjects;

namespace Example
{
    /// <summary>
    /// The museum app: landing page, topic selection, stories that play a recorded molecule, the
    /// story panel and the molecule HUD. Trajectories are the *.traj files of a folder.
    /// </summary>
    public static class StoriesScene
    {
        /// <summary>
        /// Position i is cast to UISoundType, so this order must follow that enum.
        /// </summary>
        private static readonly string[] soundNames = { "Reveal", "Pop", "Pop Plus", "Yes", "Yes Plus", "Nano Intro", "Prod", "Draw Open", "Draw Close" };

        /// <summary>
        /// Builds the scene; call it inside Host.LoadScene.
        /// </summary>
        public static void Build(string trajectoriesFolder)
        {
            // The molecule cameras sit 0.5 behind their pivot.
            var molecule = Molecule.Build(0.5f);
            var control = Add<M4LControl>("M4L Control");
            var highlightControl = Add<TopicHighlightControl>("Topic Selection Control");
            var analytics = Add<M4LAnalytics>("Analytics");
            // The downloader is pointed at the trajectories folder given on the command line.
            Set(Add<DLCDownloader>("Downloads"), "folder", trajectoriesFolder);
            Add<EnableByPlatform>("Windows Only").Platform = Platform.Windows;

            var sounds = Object("Sounds");
            for (int i = 0; i < soundNames.Length; i++)
            {
                var sound = Add<UISound>("Sound " + soundNames[i], sounds);
                sound.gameObject.AddComponent<AudioSource>();
                sound.UISoundType = (UISoundType)i;
            }

            // Starts hidden, as do the topic HUD, the molecule HUD and the story panel.
            var landingPage = Object("Landing Page", null, false);
            landingPage.AddComponent<CanvasGroup>();
            landingPage.AddComponent<LandingPageTransition>();
            Text("Welcome", landingPage, "Molecules");
            // Start leads from the landing page into topic selection.
            Button("Start", landingPage, control.EnterTopicSelectionScene);

            // Topic selection: a camera and two topics, each with two stories.
            var topicRoot = Object("Topic Selection");
            var topicCamera = Camera("Topic Camera", topicRoot);
            var appStart = Object("App Start", topicRoot);
            // The mid point sits higher and further back than the start: (0, 10, -30) against (0,
            // 5, -20).
            appStart.transform.localPosition = new Vector3(0, 5, -20);
            var appStartMidPoint = Object("App Start Mid Point", topicRoot);
            appStartMidPoint.transform.localPosition = new Vector3(0, 10, -30);
            // The two topics mirror each other, 10 to either side of the selection root.
            var topics = new List<TopicHighlightRoot>
            {
                BuildTopic("Alcohols", new Vector3(-10, 0, 0), topicRoot, highlightControl, "Ethanol", "Hydroxyl Group"),
                BuildTopic("Solvents", new Vector3(10, 0, 0), topicRoot, highlightControl, "Ethanol Solvent", "Hydrogen Bonding"),
            };
            // Only the first topic gets a sign; Billboard is looked up by name in M4LControl's
            // assembly.
            Object("Sign", topics[0].gameObject).AddComponent(typeof(M4LControl).Assembly.GetType("Billboard"));

            var topicSelectHUD = Object("Topic Select HUD");
            Text("Topic Select Title", topicSelectHUD, "Choose a topic");

            var topicHUD = Object("Topic HUD", null, false);
            var topicNameText = Text("Topic Name", topicHUD);
            var topicIcon = Image("Topic Icon", topicHUD);
            var topicBackground = Image("Topic Background", topicHUD);
            // Next, Prev and Back drive the highlight control, not M4LControl.
            Button("Next", topicHUD, highlightControl.Next);
            Button("Prev", topicHUD, highlightControl.Prev);
            Button("Back", topicHUD, highlightControl.Exit);

            Set(highlightControl,
                "control", control,
                "topicNameText", topicNameText,
                "topicIconImage", topicIcon,
                "topicBackgroundImage", topicBackground,
                "cameraTransform", topicCamera.transform,
                "fadeMaterial", Material("Fade"),
                "topicHighlights", topics,
                "appstartCameraTransform", appStart.transform,
                "appstartCameraMidPointTransform", appStartMidPoint.transform,
                "TopicHUD", topicHUD);

            var storyPanel = BuildStoryPanel(control);

            // Molecule HUD; the renderer toggle must be its first Toggle.
            var moleculeHUD = Object("Molecule HUD", null, false);
            var ballAndStick = Add<Toggle>("Ball and Stick", moleculeHUD);
            // Set before the listener is added, so building never calls SetBallAndStick.
            ballAndStick.isOn = true;
            // The cast fixes the method group to one delegate type.
            Host.AddPersistentListener(ballAndStick.onValueChanged, (Action<bool>)molecule.Rendering.SetBallAndStick);
            var title = Image("Molecule Title", moleculeHUD);
            var titleText = Text("Molecule Title Text", title.gameObject);
            var icon = Image("Molecule Icon", title.gameObject);
            var formula = Image("Formula", moleculeHUD);
            var formulaText = Text("Formula Text", formula.gameObject);
            var selection = Image("Selection", moleculeHUD);
            var selectionText = Text("Selection Text", selection.gameObject);
            var cancel = Button("Cancel Selection", selection.gameObject, control.CancelSelection);
            var highlights = Object("Highlights", moleculeHUD);
            var highlightTemplate = BuildHighlightToggle(highlights, control);
            TimeSlider(moleculeHUD, molecule);
            Button("Leave", moleculeHUD, control.LeaveSimulation);

            var background = Add<MeshRenderer>("Background");
            background.sharedMaterial = Material("Background");

            // The pool gets the toggle template, with the Highlights object as its parent.
            var highlightSetup = new InstancePoolSetup();
            Set(highlightSetup, "template", highlightTemplate, "parent", highlights.transform);
            Set(control,
                "highlightControl", highlightControl,
                "highlightSetup", highlightSetup,
                "simulation", molecule.Simulation,
                "rendering", molecule.Rendering,
                "interp", molecule.Interpolate,
                "landingPage", landingPage,
                "topicSelectionCameraRoot", topicRoot,
                "storyPanel", storyPanel,
                "interaction", molecule.Tablet,
                "topicHUD", topicHUD,
                "moleculeHUD", moleculeHUD,
                "skeletalToggleObject", ballAndStick.gameObject,
                "moleculeTitleImage", title,
                "selectionBackgroundImage", selection,
                "backgroundRenderer", background,
                "formulaBackgroundImage", formula,
                "topicSelectHUD", topicSelectHUD,
                "formulaToggleObject", formula.gameObject,
                "analytics", analytics,
                "moleculeTitleText", titleText,
                "moleculeSelectionText", selectionText,
                "moleculeFormulaText", formulaText,
                "moleculeSelectionObject", cancel.gameObject,
                "moleculeIconImage", icon);
            // Analytics gets the ball-and-stick GameObject, not the renderer component.
            Set(analytics, "control", control, "storyPanel", storyPanel, "ballAndStickRenderer", molecule.BallAndStick);
        }

        /// <summary>
        /// A topic with its camera anchors, its "Enter NAME" button and a button per story.
        /// </summary>
        private static TopicHighlightRoot BuildTopic(string name, Vector3 position, GameObject parent, TopicHighlightControl highlightControl, params string[] storyTitles)
        {
            var root = Add<TopicHighlightRoot>("Topic " + name, parent);
            root.transform.localPosition = position;
            // The anchors are local to the topic: this one 10 straight back, the sideline at (3,
            // 0, -8), and the linear vector 2 up and 15 back.
            root.CameraAnchor = Object("Camera Anchor", root.gameObject).transform;
            root.CameraAnchor.localPosition = new Vector3(0, 0, -10);
            root.CameraAnchorSideline = Object("Camera Anchor Sideline", root.gameObject).transform;
            root.CameraAnchorSideline.localPosition = new Vector3(3, 0, -8);
            root.CameraLinearCameraVector = Object("Camera Linear Vector", root.gameObject).transform;
            root.CameraLinearCameraVector.localPosition = new Vector3(0, 2, -15);
            root.TopicGroup = Add<CanvasGroup>("Topic Group", root.gameObject);
            root.ChaptersGroup = Add<CanvasGroup>("Chapters Group", root.gameObject);
            // The handler captures root, so each button enters its own topic.
            Button("Enter " + name, root.TopicGroup.gameObject, () => highlightControl.Enter(root));

            root.topic = ScriptableObject.CreateInstance<TopicAsset>();
            root.topic.Name = name;
            root.topic.TopicIcon = Sprite(name);
            root.topic.ColorA = new Color(0.2f, 0.4f, 0.8f);
            root.topic.ColorB = new Color(0.3f, 0.6f, 0.9f);
            root.topic.ColorC = new Color(0.8f, 0.9f, 1f);
            // One asset and one button per title, in the same order.
            foreach (var title in storyTitles)
            {
                var asset = ScriptableObject.CreateInstance<StoryAsset>();
                // Each story keeps a reference to the topic that lists it.
                asset.Story = BuildStory(root.topic, title);
                root.topic.Stories.Add(asset);

                var button = Add<Button>(title, root.ChaptersGroup.gameObject);
                Set(button.gameObject.AddComponent<StoryButton>(), "highlight", highlightControl, "button", button, "story", asset);
            }

            return root;
        }

        /// <summary>
        /// A story of the ethanol trajectory. Its first section links the oxygen atoms (x 13 to 18
        /// of "Story Text") and the hydroxyl group (x 28 to 41).
        /// </summary>
        private static Story BuildStory(TopicAsset topic, string title)
        {
            // Every story plays the ethanol trajectory whatever its title, and its ID is its
            // title. The link ids in the first section are the HighlightGroup IDs, case and all.
            return new Story
            {
                ID = title,
                topic = topic,
                Title = title,
                Formula = "C2H5OH",
                Icon = Sprite(title),
                Background = new Texture2D(1, 1),
                TrajectoryID = "ethanol",
                ContextState = Story.ContextStateType.Liquid,
                ContextText = title + " is a liquid at room temperature.",
                Sections =
                {
                    new StorySection { Number = 1, Heading = "Atoms", Description = "See the <link=\"Oxygen\">oxygen</link> and the <link=\"hydroxyl\">hydroxyl group</link>." },
                    new StorySection { Number = 2, Heading = "Bonds", Description = "Every atom is bonded to its neighbours." },
                },
                HighlightGroups =
                {
                    new Story.HighlightGroup { Name = "Oxygen", ID = "Oxygen" },
                    new Story.HighlightGroup { Name = "Hydroxyl", ID = "hydroxyl" },
                },
            };
        }

        /// <summary>
        /// The story panel; its scrollbar and its "Close Story" button report to the control's
        /// story analytics.
        /// </summary>
        private static StoryPanel BuildStoryPanel(M4LControl control)
        {
            var panel = Add<StoryPanel>("Story Panel", null, false);
            var contextText = Text("Context Text", panel.gameObject);
            var stateIcon = Image("State Icon", panel.gameObject);
            var scrollbar = Add<Scrollbar>("Scrollbar", panel.gameObject);
            // The same scrollbar drives the scroll view below, so scrolling the story reports
            // through StoryScrolled.
            Host.AddPersistentListener(scrollbar.onValueChanged, (Action<float>)control.StoryScrolled);
            // Closing the story reports through CloseStoryAnalytic.
            Button("Close Story", panel.gameObject, control.CloseStoryAnalytic);
            var scrollRect = Add<ScrollRect>("Scroll View", panel.gameObject);
            scrollRect.verticalScrollbar = scrollbar;

            var sections = Object("Sections", scrollRect.gameObject);
            var section = Add<StorySectionPanel>("Section", sections);
            var storyText = Text("Story Text", section.gameObject);
            Set(section,
                "numberSprites", Enumerable.Range(0, 3).Select(i => Sprite("Number " + i)).ToList(),
                "numberImage", Image("Number", section.gameObject),
                "descriptionText", storyText,
                "image", Image("Section Image", section.gameObject));

            var sectionsSetup = new InstancePoolSetup();
            // The section panel serves as the pool's template, with Sections as the parent.
            Set(sectionsSetup, "template", section.gameObject, "parent", sections.transform);
            Set(panel,
                "panelAnimator", panel.gameObject.AddComponent<Animator>(),
                "linkHandler", storyText.gameObject.AddComponent<TMProLinkHandler>(),
                "stateIcons", Enum.GetNames(typeof(Story.ContextStateType)).Select(Sprite).ToList(),
                "scrollRect", scrollRect,
                "contextText", contextText,
                "stateIconImage", stateIcon,
                "sectionsSetup", sectionsSetup);
            panel.scrollbar = scrollbar;

            return panel;
        }

        /// <summary>
        /// The inactive template of the highlight group toggles: a Toggle, then UIClicks (wired to
        /// Activate), so a click sees the toggle's new state and switching a toggle off in code
        /// selects nothing.
        /// </summary>
        private static GameObject BuildHighlightToggle(GameObject parent, M4LControl control)
        {
            // Kept inactive; it is only the template handed to the highlight pool.
            var template = Object("Highlight", parent, false);
            var toggle = template.AddComponent<Toggle>();
            var clicks = template.AddComponent<UIClicks>();
            var view = template.AddComponent<HighlightGroupToggle>();
            Host.AddPersistentListener(clicks.onSingleClick, (Action)view.Activate);
            Set(view,
                "control", control,
                "toggle", toggle,
                "groupText", Text("Highlight Text", template),
                "backgroundImage", template.AddComponent<Image>(),
                "clicks", clicks);

            return template;
        }
    }
}
