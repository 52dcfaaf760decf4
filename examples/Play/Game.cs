/*
 * Sets up the game's scenes and assets in code and then advances them frame by frame for a command
 * loop. The constructor resets Host and StoreBilling, seeds Random and sets the gem prices.
 * BuildAssets then creates the data set, bubble prefabs and modal assets, and registers a builder
 * lambda with Host for each scene name. The constructor next activates an inactive root, which
 * holds the scenes and transitions children. Click, Slide, Touch, Pause and Resume each change
 * input or state and then run frames through Run, and Show reads the active objects back as text
 * lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Larva;
using DragonPop;

namespace Play
{
    /// <summary>
    /// Does the Unity player's part: it builds the boot scene, the data assets and a builder for each
    /// scene, all as blank placeholders standing in for the project's scenes and assets, then runs
    /// frames and plays the commands. It holds no game rule: the game's own classes do the rest.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// Step of each frame, in seconds: Run(1f) makes about 60 steps, while Touch and Slide step
        /// by exactly one.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// BuildLevel indexes this array modulo 3, so its order decides the board's colour pattern.
        /// </summary>
        static readonly BubbleColor[] boardColors = { BubbleColor.Red, BubbleColor.Green, BubbleColor.Blue };

        /// <summary>
        /// Every Data&lt;T&gt; call adds to this one set, and both the root context and each level
        /// are handed this same instance.
        /// </summary>
        DataSet data = ScriptableObject.CreateInstance<DataSet>();
        /// <summary>
        /// One prefab per board colour, filled in BuildAssets and cloned by BuildLevel.
        /// </summary>
        Dictionary<BubbleColor, GameObject> bubbles = new Dictionary<BubbleColor, GameObject>();
        /// <summary>
        /// Set in BuildAssets and handed to every RootView that View builds.
        /// </summary>
        Transform overlay;

        /// <summary>
        /// Starts from an empty world with the saved data in dataPath; scene, when given, is loaded
        /// alone in place of the boot scene, as opening it in the editor does.
        /// </summary>
        public Game(string dataPath, int seed, string scene = null)
        {
            // Both resets come before SetPrice below and before the RegisterScene calls in
            // BuildAssets add to them.
            Host.Reset();
            StoreBilling.Reset();
            Application.persistentDataPath = dataPath;
            // A fixed seed makes Random's sequence repeat from run to run.
            UnityEngine.Random.seed = seed;
            // Index i is priced as product gems_t(i+1), so $0.99 goes to gems_t1 and $49.99 to
            // gems_t6, six prices for the six packs GemsButtons builds.
            string[] prices = { "$0.99", "$2.99", "$5.99", "$9.99", "$19.99", "$49.99" };
            for (int i = 0; i < prices.Length; i++)
            {
                StoreBilling.SetPrice("gems_t" + (i + 1), prices[i]);
            }

            // Runs while root does not exist yet, so the data assets, prefabs and scene builders
            // are in place before root's components are activated.
            BuildAssets();

            // Root stays inactive while its components are added, so their fields are set before
            // activation wakes them; SetActive(true) below does that.
            var root = new GameObject("root");
            root.SetActive(false);
            // SceneRoot finds this child by the path /root/scenes.
            Child(root, "scenes");
            Child(root, "transitions");
            // With no scene named, the boot path is built: a transition panel asset, and a
            // RootContext whose meta scene is main.
            if (scene == null)
            {
                var transition = Child(null, "transition", typeof(UIPanel), typeof(MetaSceneTransition));
                // The transition panel starts fully transparent.
                transition.GetComponent<UIPanel>().alpha = 0f;
                // Like every asset here, the transition comes from Child(null, ...), so it is
                // inactive, and it is then registered through Host.MakeAsset.
                root.AddComponent<MetaSceneController>().transition = Asset(transition);

                var rootContext = root.AddComponent<RootContext>();
                rootContext.allData = data;
                // This is the MetaSceneData that MetaScene("main", "", "main") creates in
                // BuildAssets.
                rootContext.metaScene = "main";
            }
            root.SetActive(true);

            if (scene != null)
            {
                // The load is not awaited here; Run(1f) below gives it frames.
                Application.LoadLevelAdditiveAsync(scene);
            }
            // A second of frames runs before returning, so the first command meets a started
            // scene.
            Run(1f);
        }

        public void Run(float seconds)
        {
            // Steps whole frames until at least seconds have passed: Run(0.5f) calls Host.Frame
            // about 30 times, Run(FrameTime) once, and zero or negative seconds never.
            for (float time = 0f; time < seconds; time += FrameTime)
            {
                Host.Frame(FrameTime);
            }
        }

        /// <summary>
        /// Clicks the newest active button of that name, as NGUI's camera sends the click.
        /// </summary>
        public bool Click(string name)
        {
            // When no active button has that name, the method returns false without running any
            // frames, and Program prints "no active NAME".
            var button = Newest<UIButton>(name);
            if (button == null)
            {
                return false;
            }

            // SendMessage reaches each component on the button's object that has an OnClick
            // method; a second of frames then lets what the click starts play out.
            button.gameObject.SendMessage("OnClick");
            Run(1f);
            return true;
        }

        public bool Slide(string name, float value)
        {
            var slider = Newest<UISlider>(name);
            if (slider == null)
            {
                return false;
            }

            // Only one frame runs after the value is set, where Click runs a full second.
            slider.value = value;
            Run(FrameTime);
            return true;
        }

        /// <summary>
        /// The newest active component of that type on an object of that name.
        /// </summary>
        static T Newest<T>(string name) where T : Component
        {
            // FindObjectsOfType sees only active objects; among the matches, this returns the one
            // with the highest instance ID, or null if none match.
            return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.name == name).OrderBy(c => c.GetInstanceID()).LastOrDefault();
        }

        /// <summary>
        /// Presses and releases at a screen point, in pixels from the bottom left.
        /// </summary>
        public void Touch(float x, float y)
        {
            // Pixels from the bottom left, the same space Show prints bubble points in; z is
            // unused.
            var position = new Vector3(x, y, 0f);
            // The button is held for one frame and released on the next, so a poll sees both the
            // press and the release, and then two seconds let what the touch starts play out.
            Host.SetMouse(position, true);
            Host.Frame(FrameTime);
            Host.SetMouse(position, false);
            Host.Frame(FrameTime);
            Run(2f);
        }

        public void Pause()
        {
            // Pause and Resume each run a second of frames after the change, so a Show that
            // follows reflects it.
            Host.Pause(true);
            Run(1f);
        }

        public void Resume()
        {
            Host.Pause(false);
            Run(1f);
        }

        public void Quit()
        {
            // Quit runs no frames afterwards, and Program returns right after calling it.
            Host.Quit();
        }

        /// <summary>
        /// What the screen would show: the active labels, sprites, buttons, slider values and scrolled
        /// panels, and in a level each bubble with its colour and screen point, and the preview colours.
        /// </summary>
        public List<string> Show()
        {
            var lines = new List<string>();
            // Each kind is listed in instance-ID order, so two Show calls over the same objects
            // print the same lines in the same order.
            foreach (var label in UnityEngine.Object.FindObjectsOfType<UILabel>().OrderBy(l => l.GetInstanceID()))
            {
                lines.Add(string.Format("label {0}: {1}", Path(label.transform), label.text));
            }
            foreach (var sprite in UnityEngine.Object.FindObjectsOfType<UISprite>().OrderBy(s => s.GetInstanceID()))
            {
                lines.Add(string.Format("sprite {0}", Path(sprite.transform)));
            }
            foreach (var button in UnityEngine.Object.FindObjectsOfType<UIButton>().OrderBy(b => b.GetInstanceID()))
            {
                lines.Add(string.Format("button {0}", button.name));
            }
            foreach (var slider in UnityEngine.Object.FindObjectsOfType<UISlider>().OrderBy(s => s.GetInstanceID()))
            {
                // Invariant culture keeps the decimal point a dot on any locale, so the value
                // prints 0.5, never 0,5.
                lines.Add(string.Format(CultureInfo.InvariantCulture, "slider {0}: {1}", slider.name, slider.value));
            }
            // Only panels with a nonzero clipOffset are listed; offsets are rounded to whole
            // units, so 12.4,-300.6 prints as 12,-301.
            foreach (var panel in UnityEngine.Object.FindObjectsOfType<UIPanel>().Where(p => p.clipOffset != Vector2.zero).OrderBy(p => p.GetInstanceID()))
            {
                lines.Add(string.Format("panel {0}: {1:0},{2:0}", Path(panel.transform), panel.clipOffset.x, panel.clipOffset.y));
            }

            // Only the first Level found is read, and its bubbles only when its GameCamera is set.
            var level = UnityEngine.Object.FindObjectsOfType<Level>().FirstOrDefault();
            if (level != null && level.GameCamera != null)
            {
                // Popping bubbles are skipped; the rest are projected to screen pixels, the space
                // Touch takes, so a printed point can be passed straight to touch.
                foreach (var bubble in UnityEngine.Object.FindObjectsOfType<Bubble>().Where(b => !b.IsPopping).OrderBy(b => b.GetInstanceID()))
                {
                    var point = level.GameCamera.WorldToScreenPoint(bubble.transform.position);
                    lines.Add(string.Format("bubble {0} at {1:0},{2:0}", bubble.Color, point.x, point.y));
                }
                if (level.PreviewController != null)
                {
                    lines.Add("preview " + string.Join(" ", level.PreviewController.Previews));
                }
            }
            return lines;
        }

        static string Path(Transform transform)
        {
            var parent = transform.parent;
            // A label price under pack3 prints as pack3/price; with no parent, or directly under
            // an object with a Context, the bare name is printed.
            return parent == null || parent.GetComponent<Context>() != null ? transform.name : parent.name + "/" + transform.name;
        }

        #region Assets

        void BuildAssets()
        {
            // Each prefab is an inactive object with a CircleCollider2D, a Rigidbody2D and a
            // Bubble of that colour.
            foreach (var color in boardColors)
            {
                var bubble = Child(null, "bubble" + color, typeof(CircleCollider2D), typeof(Rigidbody2D));
                bubble.AddComponent<Bubble>().color = color;
                bubbles[color] = Asset(bubble);
            }
            var bubbleData = Data<BubbleData>("bubbles");
            // The BubbleData named bubbles is the one BuildLevel names through bubbleDataName.
            bubbleData.bubbles.AddRange(bubbles.Values);

            overlay = Asset(Child(null, "overlay", typeof(UIPanel), typeof(ModalView))).transform;
            // The credits list is taller than its panel, so that it scrolls.
            var aboutView = Modal<AboutView>(view => {
                // The bounds are 1000 high against a 400-high panel, which leaves 600 units to
                // scroll.
                view.scrollView.bounds.size = new Vector3(0f, 1000f, 0f);
                view.panel.height = 400f;
            });
            // Options holds a reference to the about modal, so aboutView has to be built first.
            var optionsView = Modal<OptionsView>(view => view.aboutView = aboutView);

            var habitat = Data<HabitatData>("habitat");
            habitat.habitatName = "FOREST";
            // Level n is a meta scene made of its own scene, hud, dragons and combos, and its
            // board has n rows.
            for (int level = 1; level <= 3; level++)
            {
                var levelScene = "level" + level;
                var metaScene = MetaScene(levelScene, "DragonPop.LevelBridge", levelScene, "hud", "dragons", "combos");
                // MetaScene puts every scene on UI; the level scene at index 0 and dragons at
                // index 2 move to Default, so only hud and combos stay on UI.
                metaScene.scenes[0].layer = "Default";
                metaScene.scenes[2].layer = "Default";
                habitat.levels.Add(metaScene);
                // Copied per iteration because the for variable is shared: capturing level itself
                // would give every builder the 4 it holds after the loop.
                int rows = level;
                Host.RegisterScene(levelScene, () => BuildLevel(rows));
            }
            // Main and map each have an empty context and a single scene named like the meta
            // scene.
            MetaScene("main", "", "main");
            MetaScene("map", "", "map");

            var winView = Modal<WinView>(null);
            var lossView = Modal<LossView>(null);
            // GemsButtons fills this modal with its six packs.
            var gemsView = Modal<GemsView>(GemsButtons);
            var buyBubblesView = Modal<BuyBubblesView>(null);
            var buyLivesView = Modal<BuyLivesView>(null);
            var messageView = Modal<MessageView>(null);
            var levelEntryView = Modal<LevelEntryView>(null);

            // These builders capture the modal assets made above, so all of those exist before any
            // builder runs.
            Host.RegisterScene("main", () => {
                var view = View<MainView>("main");
                view.optionsView = optionsView;
                view.mapMetaScene = "map";
            });
            Host.RegisterScene("map", () => {
                var view = View<MapView>("map");
                view.mainMetaScene = "main";
                view.buyLivesView = buyLivesView;
                view.gemsView = gemsView;
                view.messageView = messageView;
                view.levelEntryView = levelEntryView;
                // Widgets fills only Component-typed fields, so GameObject fields such as
                // livesButton, mapNodes and shotsRemaining are built here by hand.
                view.livesButton = Child(view.gameObject, "livesButton", typeof(UIButton));
                Widgets(view.livesButton, typeof(LivesButton));
                view.mapNodes = Child(view.gameObject, "mapNodes", typeof(UICenterOnChild));
                // Three pages sit under mapNodes, and every level button goes on the first.
                view.mapPages = Enumerable.Range(1, 3).Select(page => Child(view.mapNodes, "page" + page)).ToList();
                // One button per entry in habitat.levels, so level1 to level3 on the map match the
                // three meta scenes added above.
                for (int level = 1; level <= habitat.levels.Count; level++)
                {
                    var button = Child(view.mapPages[0], "level" + level, typeof(UIButton));
                    Widgets(button, typeof(LevelButton));
                    view.levelButtons.Add(button);
                }
                view.pagerWidget.centerOnChild = view.mapNodes.GetComponent<UICenterOnChild>();
                view.pagerWidget.pages = view.mapPages;
            });
            Host.RegisterScene("hud", () => {
                var view = View<HudView>("hud");
                view.mapMetaScene = "map";
                view.optionsView = optionsView;
                view.winView = winView;
                view.gemsView = gemsView;
                view.buyBubblesView = buyBubblesView;
                view.lossView = lossView;
                view.shotsRemaining = Child(view.gameObject, "shotsRemaining", typeof(FollowObject));
            });
            Host.RegisterScene("dragons", BuildDragons);
            Host.RegisterScene("combos", BuildCombos);
        }

        T Data<T>(string name) where T : Data
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            // The Guid is built from the 16-byte MD5 of the name, so an asset keeps the same guid
            // on every run, and two assets with the same name share one.
            asset.guid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name))).ToString();
            data.items.Add(asset);
            return asset;
        }

        MetaSceneData MetaScene(string name, string context, params string[] scenes)
        {
            var metaScene = Data<MetaSceneData>(name);
            metaScene.context = context;
            for (int i = 0; i < scenes.Length; i++)
            {
                var scene = new MetaSceneData.Scene();
                scene.name = scenes[i];
                scene.layer = "UI";
                // Render order follows list position: the first scene gets 0, the second gets 1.
                scene.renderOrder = i;
                // -1 has every bit set, so the mask covers all layers.
                scene.cullingMask = -1;
                metaScene.scenes.Add(scene);
            }
            return metaScene;
        }

        GameObject Modal<T>(Action<T> fill) where T : ModalView
        {
            // The object is named after the view type; the win modal's object, for example, is
            // WinView.
            var go = Child(null, typeof(T).Name, typeof(UIPanel));
            go.GetComponent<UIPanel>().alpha = 0f;
            var view = (T)Widgets(go, typeof(T));
            // animateIn is a Tweens component on the modal's own object.
            view.animateIn = go.AddComponent<Tweens>();
            if (fill != null)
            {
                fill(view);
            }
            return Asset(go);
        }

        /// <summary>
        /// The six packs of the gems shop, each a button whose widget holds its gems, its price and
        /// the popular mark.
        /// </summary>
        static void GemsButtons(GemsView view)
        {
            // Packs are numbered 1 to 6, like the gems_t product IDs priced in the constructor.
            for (int i = 1; i <= 6; i++)
            {
                var pack = Child(view.gameObject, "pack" + i, typeof(UIWidget), typeof(UIButton));
                var gemsButton = new GemsView.GemsButton();
                gemsButton.widget = pack.GetComponent<UIWidget>();
                gemsButton.button = pack.GetComponent<UIButton>();
                gemsButton.gems = Child(pack, "gems", typeof(UILabel)).GetComponent<UILabel>();
                gemsButton.price = Child(pack, "price", typeof(UILabel)).GetComponent<UILabel>();
                gemsButton.popular = Child(pack, "popular", typeof(UISprite));
                view.gemsButtons.Add(gemsButton);
            }
        }

        #endregion

        #region Scenes

        /// <summary>
        /// A scene's root object, put under /root/scenes/ as Unity's additive load would.
        /// </summary>
        static GameObject SceneRoot(string name)
        {
            // GameObject.Find skips inactive objects, so this finds /root/scenes only after the
            // constructor has activated root.
            return Child(GameObject.Find("/root/scenes"), name);
        }

        T View<T>(string name) where T : RootView
        {
            var go = SceneRoot(name);
            // Each view scene gets its own camera carrying NGUI's UICamera, which delivers clicks
            // to its widgets.
            Child(go, "camera", typeof(Camera), typeof(UICamera));
            var view = (T)Widgets(go, typeof(T));
            view.overlay = overlay;
            return view;
        }

        /// <summary>
        /// A board of rows of red, green and blue groups of three, the top row pinned, a gun with
        /// its preview points, walls, a floating wall and the floor.
        /// </summary>
        void BuildLevel(int rows)
        {
            var go = SceneRoot("level");
            var level = go.AddComponent<Level>();
            level.allData = data;
            level.bubbleDataName = "bubbles";
            // Each colour gets rows + 1 shots, so level 2 has 3 red, 3 green and 3 blue.
            level.shotsData = new ShotsData { Red = rows + 1, Green = rows + 1, Blue = rows + 1 };

            var camera = Child(go, "camera", typeof(Camera));
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.GetComponent<Camera>().orthographicSize = 8f;

            var gun = Child(go, "gun").AddComponent<Gun>();
            gun.transform.position = new Vector3(0f, -6f, 0f);
            // Loaded and next are trigger circles on the Touchable layer; loaded sits at the gun,
            // next 1.5 left and 0.5 below it.
            gun.loadedPoint = Touchable(gun.gameObject, "loaded", 0f, 0f);
            gun.nextPoint = Touchable(gun.gameObject, "next", -1.5f, -0.5f);
            gun.shotsRemainingPoint = Child(gun.gameObject, "shots").transform;
            // The shots point has no collider, only a position.
            gun.shotsRemainingPoint.localPosition = new Vector3(1.5f, -0.5f, 0f);

            // The side walls bounce shots back, as the level scene's side walls do.
            var bouncy = new PhysicsMaterial2D { bounciness = 1f };
            // The side walls at x = ±5.2 sit just outside the board, whose widest rows run from x
            // = -4 to 4.
            Box<Wall>(go, "leftWall", -5.2f, 0f, 0.4f, 20f).sharedMaterial = bouncy;
            Box<Wall>(go, "rightWall", 5.2f, 0f, 0.4f, 20f).sharedMaterial = bouncy;
            Box<Wall>(go, "topWall", 0f, 7.2f, 12f, 0.4f);
            Box<FloatingWall>(go, "floatingWall", 4.6f, 2f, 0.4f, 0.4f);
            Box<Floor>(go, "floor", 0f, -7.8f, 12f, 0.4f);

            for (int row = 0; row < rows; row++)
            {
                // Even rows hold 9 bubbles and odd rows 8, the odd rows shifted half a unit right
                // and each row 0.866 below the one above.
                for (int column = 0; column < 9 - row % 2; column++)
                {
                    // The colour runs in blocks of three columns and shifts by one each row: row
                    // 0, column 4 gives (1+0)%3 = 1, Green, and row 1, column 4 gives 2, Blue.
                    var bubble = (GameObject)UnityEngine.Object.Instantiate(bubbles[boardColors[(column / 3 + row) % 3]]);
                    bubble.transform.parent = go.transform;
                    bubble.transform.position = new Vector3(-4f + column + (row % 2) * 0.5f, 6f - row * 0.866f, 0f);
                    // Only row 0 is kinematic; every lower row is a dynamic body.
                    bubble.GetComponent<Rigidbody2D>().isKinematic = row == 0;
                }
            }
        }

        static Transform Touchable(GameObject parent, string name, float x, float y)
        {
            var go = Child(parent, name, typeof(CircleCollider2D));
            go.transform.localPosition = new Vector3(x, y, 0f);
            // As a trigger, the circle reports contacts without a physical collision response.
            go.GetComponent<CircleCollider2D>().isTrigger = true;
            go.layer = Layers.GetLayer(Layer.Touchable);
            return go.transform;
        }

        static BoxCollider2D Box<T>(GameObject parent, string name, float x, float y, float width, float height) where T : Component
        {
            var go = Child(parent, name, typeof(BoxCollider2D), typeof(T));
            // This sets the world position, not the local one.
            go.transform.position = new Vector3(x, y, 0f);
            var box = go.GetComponent<BoxCollider2D>();
            box.size = new Vector2(width, height);
            return box;
        }

        /// <summary>
        /// The dragon, two baby dragons and their eggs, hatching at one and two stars.
        /// </summary>
        static void BuildDragons()
        {
            var go = SceneRoot("dragons");
            go.AddComponent<Background>();
            var controller = Child(go, "dragonsController").AddComponent<DragonsController>();
            controller.dragon = Child(go, "dragon").AddComponent<Dragon>();
            for (int i = 1; i <= 2; i++)
            {
                var baby = Child(go, "baby" + i).AddComponent<BabyDragon>();
                // Baby i and egg i both hatch at i stars: baby1 and egg1 at one star, baby2 and
                // egg2 at two.
                baby.starsToHatch = i;
                controller.babies.Add(baby);
                Child(go, "egg" + i).AddComponent<Egg>().starsToHatch = i;
            }
        }

        static void BuildCombos()
        {
            var go = SceneRoot("combos");
            var combos = go.AddComponent<Combos>();
            combos.comboCamera = Child(go, "camera", typeof(Camera)).GetComponent<Camera>();
            combos.pointsWidget = ComboWidget("points");
            combos.bonusPointsWidget = ComboWidget("bonusPoints");
        }

        static GameObject ComboWidget(string name)
        {
            // Combo widgets are parentless, inactive assets rather than children of the combos
            // scene.
            var go = Child(null, name);
            go.AddComponent<ComboWidget>().visual = Child(go, "visual", typeof(SpriteRenderer));
            return Asset(go);
        }

        #endregion

        #region Placeholders

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name);
            // A parentless object is deactivated at once, so it becomes an inactive template for
            // Asset; a parented one follows its parent's active state.
            if (parent == null)
            {
                go.SetActive(false);
            }
            else
            {
                go.transform.parent = parent.transform;
            }
            foreach (var type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        static GameObject Asset(GameObject go)
        {
            Host.MakeAsset(go);
            return go;
        }

        static bool IsWidget(Type type)
        {
            // Any component type from NGUI's assembly counts as a widget, and so do the three game
            // types listed here.
            return typeof(Component).IsAssignableFrom(type) &&
                   (type.Assembly == typeof(UIWidget).Assembly || type == typeof(StarsWidget) || type == typeof(PagerWidget) || type == typeof(DragonPop.GemsButton));
        }

        /// <summary>
        /// Adds the component and a blank widget object, named after the field, for each widget
        /// field it declares: three for a list, five for the hearts. A field named button is put on
        /// the object itself, so that the button has the object's name.
        /// </summary>
        static Component Widgets(GameObject go, Type type)
        {
            // A component already on the object is reused, so a type added earlier by Child is
            // filled in place rather than added twice.
            var component = go.GetComponent(type) ?? go.AddComponent(type);
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var fieldType = field.FieldType;
                if (IsWidget(fieldType))
                {
                    // The call recurses, so a widget's own widget fields get child objects of
                    // their own too.
                    field.SetValue(component, Widgets(field.Name == "button" ? go : Child(go, field.Name), fieldType));
                }
                else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>) && IsWidget(fieldType.GetGenericArguments()[0]))
                {
                    // The component's initializer must already have created the list; a null list
                    // here would throw on Add.
                    var list = (IList)field.GetValue(component);
                    // Lists whose names start with heart get 5 entries, others 3; Sprites is
                    // dropped from the name, so heartSprites yields heart1 to heart5 and
                    // starSprites yields star1 to star3.
                    for (int i = 1, count = field.Name.StartsWith("heart") ? 5 : 3; i <= count; i++)
                    {
                        list.Add(Widgets(Child(go, field.Name.Replace("Sprites", "") + i), fieldType.GetGenericArguments()[0]));
                    }
                }
            }
            return component;
        }

        #endregion
    }
}
