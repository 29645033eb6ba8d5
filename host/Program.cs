// The example host: plays Unity's part for the game's scripts. It builds the scene in code, as a scene
// file would hold it, runs frames in real time and, between frames, carries out the commands typed on
// standard input (see README.md).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Script.Mgr;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// Everything is static: BuildScene fills `scene` once, then the Main loop alternates one engine
/// frame with the commands queued since the last one, and every command finds its target by walking
/// that same object tree.
/// </summary>
public static class Program
{
    /// <summary>
    /// Public and non-public instance members, so commands can reach private handlers and private
    /// serialized fields; property lookups elsewhere use the default flags and so see public
    /// properties only.
    /// </summary>
    private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    // The pages that `show` prints, in this order; the tab pages are open on their tab.
    private static readonly string[] Pages =
    {
        "AudioMgr", "SplashPage", "LoadingPage", "NetworkLoadingPage", "DisconnectionPage", "MainPage", "LoopTaskItem", "BottomPage",
        "TaskPage", "MyPage", "FirstAnswerPage", "AnswerResultPage", "GetRewardPage", "GetRewardADPage", "OpenRedPage",
        "RedAnimationPage", "SignPage", "TurntablePage", "SettingPage", "NoviceRedPage", "NoviceWithdrawalPage",
        "WXLoginPage", "UserFeedBack"
    };

    /// <summary>
    /// Page name to the OffsetActive number on which IsOpen counts that page open; for example
    /// TaskPage counts open only while its value is 2, and a page not listed here counts open for
    /// any value other than 0.
    /// </summary>
    private static readonly Dictionary<string, int> Tabs = new Dictionary<string, int> { { "TaskPage", 2 }, { "MyPage", 3 } };

    /// <summary>
    /// Root "Canvas" object; Member, Show and Fill start every search here, so it must be built
    /// before the first command is run.
    /// </summary>
    private static GameObject scene;
    /// <summary>
    /// Inactive child of the root holding the template objects (bullet, task item, red packet) that
    /// scripts copy, so the templates themselves never show as active.
    /// </summary>
    private static GameObject prefabs;

    public static int Main(string[] args)
    {
        var server = Setting(args, "--server", "http://127.0.0.1:5080").TrimEnd('/');
        HttpHandler.ServerUrl = server;
        HttpHandler.ResServerUrl = server + "/answer/";
        HttpHandler.ReportUrl = server + "/adRequest/questionReportCpm";
        // A relative data folder is resolved against the current directory before being handed to
        // the engine.
        Engine.SetDataPath(Path.GetFullPath(Setting(args, "--data", "data")));

        BuildScene();

        // Standard input is read on its own thread, because ReadLine blocks; the frame loop only
        // takes finished lines from this queue and never waits on input.
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            // Marking the queue complete at end of input is what lets the loop below see
            // IsCompleted and exit once the queue is empty.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Elapsed time on this clock is compared with waitUntil, so a wait holds commands back
        // while frames keep running.
        var clock = Stopwatch.StartNew();
        // Seconds on the clock before which no further command is taken; 0 lets the first commands
        // through at once.
        double waitUntil = 0;
        while (true)
        {
            // One frame runs before each batch of commands, so a command sees the state after at
            // least one frame since the previous batch.
            Engine.Frame();
            // The time test comes first, so a wait run inside this batch stops further commands in
            // the same pass; TryTake returns false at once when the queue is empty.
            while (clock.Elapsed.TotalSeconds >= waitUntil && commands.TryTake(out var line))
            {
                Console.WriteLine("> " + line);
                // At most three parts, so the last keeps its inner spaces: "item Page.List 2
                // Click" gives "item", "Page.List" and "2 Click"; a blank line gives no parts and
                // is skipped.
                var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }
                if (parts[0] == "quit")
                {
                    return 0;
                }
                if (parts[0] == "wait")
                {
                    // The delay is read as seconds with an invariant decimal point; "wait 1.5" at
                    // 10 s on the clock sets waitUntil to 11.5.
                    waitUntil = clock.Elapsed.TotalSeconds + double.Parse(parts[1], CultureInfo.InvariantCulture);
                    continue;
                }
                try
                {
                    Run(parts);
                }
                catch (Exception e)
                {
                    // Handlers called by reflection report their own error wrapped in
                    // TargetInvocationException, so the inner one is logged instead; a failed
                    // command never ends the loop.
                    Debug.LogError(e is TargetInvocationException ? e.InnerException : e);
                }
            }
            // Exits only when input has ended, every queued command has been taken and any pending
            // wait has passed, so a trailing wait still lets frames run.
            if (commands.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil)
            {
                return 0;
            }
            // The pause between frames keeps the loop from spinning, so frames follow real time.
            Thread.Sleep(15);
        }
    }

    /// <summary>
    /// Returns the word after the option, or the fallback when the option is absent or is the last
    /// argument.
    /// </summary>
    private static string Setting(string[] args, string option, string fallback)
    {
        var i = Array.IndexOf(args, option);
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
    }

    private static void Run(string[] parts)
    {
        switch (parts[0])
        {
            case "click":
                // Without a third part the handler gets an empty argument list.
                Call(parts[1], parts.Length > 2 ? parts[2].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0]);
                break;
            case "item":
                // The third part holds the item index and, optionally, a method name to call on
                // that item.
                ClickItem(parts[1], parts[2].Split(' ', StringSplitOptions.RemoveEmptyEntries));
                break;
            case "set":
                // The named field is read from whichever component Member finds; an InputField
                // gets the text (empty when no value follows), and any other field is treated as a
                // Toggle and set from "true" or "false".
                var field = Member(parts[1], out var component);
                var target = component.GetType().GetField(field, AnyMember).GetValue(component);
                if (target is InputField input)
                {
                    input.text = parts.Length > 2 ? parts[2] : "";
                }
                else
                {
                    ((Toggle) target).isOn = bool.Parse(parts[2]);
                }
                break;
            case "focus":
                Engine.Focus(bool.Parse(parts[1]));
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("unknown command: " + parts[0]);
                break;
        }
    }

    // click Object.Method [whole numbers]: a handler of a page or manager, as its button calls it.
    private static void Call(string objectMethod, string[] args)
    {
        // The method is searched across base classes, so inherited private handlers are found too.
        var name = Member(objectMethod, out var component);
        var method = Method(component.GetType(), name);
        var parameters = method.GetParameters();
        object[] values;
        if (parameters.Length == 1 && parameters[0].IsDefined(typeof(ParamArrayAttribute)))
        {
            // A single params parameter takes every argument parsed as an int, wrapped as one
            // array so Invoke passes it as that one argument; "click X.M 1 2 3" gives M(new[] {1,
            // 2, 3}).
            values = new object[] { args.Select(a => (object) int.Parse(a)).ToArray() };
        }
        else
        {
            // Each argument is converted to its parameter's type with invariant culture;
            // parameters past the given arguments take their declared default value.
            values = parameters.Select((p, i) => i < args.Length ? Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture) : p.DefaultValue).ToArray();
        }
        method.Invoke(component, values);
    }

    // item Object.Collection index [Method]: a click on an item of a bound list.
    private static void ClickItem(string objectCollection, string[] args)
    {
        // The list is a public property; its runtime type must offer a GetItem(int) method, looked
        // up by name and returning the ItemContext at that index.
        var name = Member(objectCollection, out var component);
        var collection = component.GetType().GetProperty(name).GetValue(component);
        var item = (ItemContext) collection.GetType().GetMethod("GetItem").Invoke(collection, new object[] { int.Parse(args[0]) });
        if (args.Length > 1)
        {
            // A named method is called on the item with no arguments; without one, the item's own
            // click callback runs with the item itself.
            Method(item.GetType(), args[1]).Invoke(item, null);
        }
        else
        {
            item.OnItemClick(item);
        }
    }

    // Finds "Object.Member": the object by name (active ones first) and its component that has the member.
    private static string Member(string objectMember, out Component component)
    {
        // The last dot splits, so an object name may itself contain dots: "A.B.Click" means object
        // "A.B" and member "Click"; a name without a dot throws, and the main loop logs it.
        var dot = objectMember.LastIndexOf('.');
        var name = objectMember.Substring(dot + 1);
        // Several objects may share a name; active ones are tried first, and OrderBy keeps scene
        // order within each group.
        var objects = Descendants(scene).Where(go => go.name == objectMember.Substring(0, dot)).OrderBy(go => go.activeInHierarchy ? 0 : 1);
        // The first component in that order declaring a method or field of that name (any access)
        // or a public property of that name wins.
        component = objects.SelectMany(go => go.GetComponents<Component>())
            .FirstOrDefault(c => Method(c.GetType(), name) != null || c.GetType().GetField(name, AnyMember) != null || c.GetType().GetProperty(name) != null);
        if (component == null)
        {
            throw new ArgumentException("no object has " + objectMember);
        }
        return name;
    }

    private static MethodInfo Method(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            // DeclaredOnly at each level returns the most derived declaration and also reaches
            // private methods of base classes.
            var method = type.GetMethod(name, AnyMember | BindingFlags.DeclaredOnly);
            if (method != null)
            {
                return method;
            }
        }
        return null;
    }

    /// <summary>
    /// Depth-first, the given object first, then each child's subtree in child order; inactive
    /// objects are included.
    /// </summary>
    private static IEnumerable<GameObject> Descendants(GameObject go)
    {
        yield return go;
        for (var i = 0; i < go.transform.childCount; i++)
        {
            foreach (var child in Descendants(go.transform.GetChild(i).gameObject))
            {
                yield return child;
            }
        }
    }

    // show: every open page, its bound values and the texts and images shown on it.
    private static void Show()
    {
        // Pages print in the order of Pages, and a page whose IsOpen answer is false is skipped.
        foreach (var page in Pages.Select(p => Descendants(scene).First(go => go.name == p)).Where(IsOpen))
        {
            Console.WriteLine("[" + page.name + "]");
            foreach (var context in page.GetComponents<MonoBehaviourContext>())
            {
                // Only public properties declared on the context's own class are printed;
                // collections (but not strings, which enumerate as characters) print one indexed
                // line per item.
                foreach (var property in context.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    var value = property.GetValue(context);
                    if (value is IEnumerable items && !(value is string))
                    {
                        var i = 0;
                        foreach (var item in items)
                        {
                            Console.WriteLine("  " + property.Name + "[" + i++ + "] " + Bound(item));
                        }
                    }
                    else
                    {
                        Console.WriteLine("  " + property.Name + " = " + value);
                    }
                }
            }
            // Only active objects, the page itself included; the path walks parents up to the
            // page, for example "Panel/Title", and the page itself prints as just its name.
            foreach (var go in Descendants(page).Where(go => go.activeInHierarchy))
            {
                var path = go.name;
                for (var t = go.transform; t != page.transform; t = t.parent)
                {
                    path = t.parent.gameObject.name + "/" + path;
                }
                foreach (var text in go.GetComponents<Text>().Where(t => !string.IsNullOrEmpty(t.text)))
                {
                    Console.WriteLine("  " + path + ": " + text.text);
                }
                foreach (var image in go.GetComponents<RawImage>().Where(r => r.texture != null))
                {
                    Console.WriteLine("  " + path + ": texture " + image.texture.width + "x" + image.texture.height);
                }
                foreach (var source in go.GetComponents<AudioSource>().Where(a => a.clip != null))
                {
                    Console.WriteLine("  " + path + ": " + (source.isPlaying ? "playing " : "paused ") + source.clip.name);
                }
                // Buttons are listed only when they cannot be clicked.
                foreach (var button in go.GetComponents<Button>().Where(b => !b.interactable))
                {
                    Console.WriteLine("  " + path + ": disabled");
                }
            }
            foreach (var component in page.GetComponents<Component>())
            {
                // Public RectTransform fields named Offset… print their horizontal slide position;
                // SettingPage's panel, built at x 850, prints "OffsetRTF.x = 850" until a script
                // moves it.
                foreach (var field in component.GetType().GetFields().Where(f => f.FieldType == typeof(RectTransform) && f.Name.StartsWith("Offset")))
                {
                    Console.WriteLine("  " + field.Name + ".x = " + ((RectTransform) field.GetValue(component)).anchoredPosition.x);
                }
            }
        }
    }

    private static string Bound(object item)
    {
        // Prints the item's own public properties as "Name=value" pairs joined by spaces.
        return string.Join(" ", item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Select(p => p.Name + "=" + p.GetValue(item)));
    }

    private static bool IsOpen(GameObject page)
    {
        // Components are checked in order and the first one that yields an answer decides; a page
        // with none of these members falls back to whether it is active in the tree.
        foreach (var component in page.GetComponents<Component>())
        {
            var type = component.GetType();
            // A bool OffsetActive is the answer itself; an int one is a tab number checked against
            // Tabs.
            var offset = type.GetProperty("OffsetActive")?.GetValue(component);
            if (offset is bool open)
            {
                return open;
            }
            if (offset is int tab)
            {
                return Tabs.TryGetValue(page.name, out var shownOn) ? tab == shownOn : tab != 0;
            }
            // A public OffsetGo field is preferred over Offset, and the page is open while that
            // panel object is itself active.
            var offsetGo = (type.GetField("OffsetGo") ?? type.GetField("Offset"))?.GetValue(component) as GameObject;
            if (offsetGo != null)
            {
                return offsetGo.activeSelf;
            }
        }
        return page.activeInHierarchy;
    }

    // The scene, as a scene file would hold it: one object a manager or page, every serialized field set.
    private static void BuildScene()
    {
        // The root stays inactive while children are added and filled, and is switched on once at
        // the end, so no page goes live with empty fields.
        scene = new GameObject("Canvas", typeof(RectTransform));
        scene.SetActive(false);
        scene.AddComponent<DontDestroyOnLoad>();
        // Templates sit under this inactive child, so they stay out of view and off the active
        // list in show.
        prefabs = Child(scene, "Prefabs");
        prefabs.SetActive(false);

        // The JSON tables are read from Resources beside the host binary; a missing file stops
        // start-up with an exception.
        var resources = Path.Combine(AppContext.BaseDirectory, "Resources");
        var db = Add<DBMgr>("DBMgr");
        db.MusicTablesJson = new TextAsset(File.ReadAllText(Path.Combine(resources, "MusicTables.json")));
        db.RandomUsersJson = new TextAsset(File.ReadAllText(Path.Combine(resources, "RandomUsers.json")));
        Add<AppMgr>("AppMgr");
        Add<AdMgr>("AdMgr");
        Add<AudioMgr>("AudioMgr");
        Add<SDKMgr>("SDKMgr");

        var main = Add<MainPage>("MainPage");
        // GameMgr is added directly, not through Add, so Fill never runs on it and its three
        // fields are set here by hand.
        var game = Child(scene, "GameMgr").AddComponent<GameMgr>();
        // Both answer buttons sit under MainPage, each with the Image and Button components.
        game.AnswerItems = new[] { AnswerItem(main, "AnswerItem1"), AnswerItem(main, "AnswerItem2") };
        game.BulletItem = Prefab<BulletItem>("BulletItem");
        game.BulletRoot = Child(main.gameObject, "BulletRoot").transform;

        var openRed = Add<OpenRedPage>("OpenRedPage");
        // Add has already filled OffsetGo, so the six red items and, below, the eight turntable
        // items are placed inside each page's panel.
        openRed.RedItems = Enumerable.Range(1, 6).Select(i => Fill(Child(openRed.OffsetGo, "RedItem" + i).AddComponent<RedItem>())).ToArray();
        var turntable = Add<TurntablePage>("TurntablePage");
        turntable.Items = Enumerable.Range(1, 8).Select(i => Fill(Child(turntable.OffsetGo, "TurntableItem" + i).AddComponent<TurntableItem>())).ToArray();
        // The setup runs before Fill, and Fill only sets fields still null, so this red packet
        // template is kept.
        Add<RedAnimationPage>("RedAnimationPage", page => page.RedItem = (RectTransform) Child(prefabs, "RedPacket").transform);
        Add<MyPage>("MyPage", page => page.MyTaskOpportunityItem = Prefab<MyTaskOpportunityItem>("MyTaskOpportunityItem"));
        // OffsetRTF was created by Fill as the transform of a child object; moving it to x 850
        // places the settings panel off to the side.
        Add<SettingPage>("SettingPage").OffsetRTF.anchoredPosition = new Vector2(850, 0);

        Add<SplashPage>("SplashPage");
        Add<LoadingPage>("LoadingPage");
        Add<NetworkLoadingPage>("NetworkLoadingPage");
        Add<DisconnectionPage>("DisconnectionPage");
        Add<BottomPage>("BottomPage");
        Add<LoopTaskItem>("LoopTaskItem");
        Add<FirstAnswerPage>("FirstAnswerPage");
        Add<AnswerResultPage>("AnswerResultPage");
        Add<GetRewardPage>("GetRewardPage");
        Add<GetRewardADPage>("GetRewardADPage");
        Add<SignPage>("SignPage");
        Add<TaskPage>("TaskPage");
        Add<NoviceRedPage>("NoviceRedPage");
        Add<NoviceWithdrawalPage>("NoviceWithdrawalPage");
        Add<WXLoginPage>("WXLoginPage");
        Add<UserFeedBack>("UserFeedBack");

        scene.SetActive(true);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        // Every object gets a RectTransform, so the Transform fields Fill sets can be cast to
        // RectTransform.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform);
        return go;
    }

    private static T Add<T>(string name, Action<T> setup = null) where T : Component
    {
        // Setup runs before Fill, so fields set there are left alone.
        var component = Child(scene, name).AddComponent<T>();
        setup?.Invoke(component);
        return Fill(component);
    }

    private static T Prefab<T>(string name) where T : Component
    {
        // Templates go under the inactive prefabs holder rather than the page that uses them.
        return Fill(Child(prefabs, name).AddComponent<T>());
    }

    private static AnswerItem AnswerItem(Component page, string name)
    {
        var go = Child(page.gameObject, name);
        // The Image and Button are added before the AnswerItem, so they exist on the object when
        // the script is attached.
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        return Fill(go.AddComponent<AnswerItem>());
    }

    // Sets each serialized field left empty: a child object for a GameObject or UI component (under the
    // page's panel, once it has one), blank sprites for art.
    private static T Fill<T>(T component) where T : Component
    {
        // Collects public and [SerializeField] fields level by level from the runtime type up to,
        // but not including, MonoBehaviour, so private fields of base classes are included.
        var fields = new List<FieldInfo>();
        for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
        {
            fields.AddRange(type.GetFields(AnyMember | BindingFlags.DeclaredOnly).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))));
        }
        var panel = component.gameObject;
        // GameObject fields come first, so a GameObject named Offset… becomes the panel before
        // Transform and UI fields are placed; with OffsetGo and a Text field Title the Text lands
        // at Page/OffsetGo/Title, and fields already set are skipped.
        foreach (var field in fields.OrderBy(f => f.FieldType == typeof(GameObject) ? 0 : 1).Where(f => f.GetValue(component) == null))
        {
            var type = field.FieldType;
            if (type == typeof(GameObject))
            {
                // GameObject fields always go directly under the component's own object, never
                // under the panel.
                var go = Child(component.gameObject, field.Name);
                field.SetValue(component, go);
                if (field.Name.StartsWith("Offset"))
                {
                    panel = go;
                }
            }
            else if (type == typeof(Sprite[]))
            {
                // Sprite arrays get three blank sprites.
                field.SetValue(component, Enumerable.Range(0, 3).Select(i => Blank()).ToArray());
            }
            else if (type == typeof(Sprite))
            {
                field.SetValue(component, Blank());
            }
            else if (typeof(Transform).IsAssignableFrom(type))
            {
                // Any Transform type, RectTransform included, gets the transform of a new child of
                // the panel.
                field.SetValue(component, Child(panel, field.Name).transform);
            }
            else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Text).Assembly)
            {
                field.SetValue(component, Child(panel, field.Name).AddComponent(type));
            }
        }
        return component;
    }

    private static Sprite Blank()
    {
        // A 4 by 4 texture with a sprite covering all of it, pivot at the centre.
        var texture = new Texture2D(4, 4);
        return Sprite.Create(texture, new Rect(0, 0, 4, 4), Vector2.one / 2);
    }
}
