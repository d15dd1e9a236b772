// The start: plays the engine's part for the game's scripts. It builds the scene, runs the clock and
// turns the player's commands (one a line on standard input) into pointer events and button clicks.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using meldario;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
    /// <summary>
    /// Keeps the built scene and turns each command into calls on the game's components. Tap, drag
    /// and click end with one Engine.Step, look steps between its drag and its end, wait advances
    /// the clock, and show only reads.
    /// </summary>
    public class Host
    {
        public const string DefaultServerUrl = "http://127.0.0.1:7770/casualgame";
        public readonly Scene scene;

        public Host(string serverUrl)
        {
            scene = Scene.Build(serverUrl);
            // One Engine.Step runs after the build and before any command is read.
            Engine.Step();
        }

        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            // The ?? binds tighter than ?:, so the order is the first argument, else the
            // environment variable, else the default. An empty first argument still wins over
            // both.
            var url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("MELDARIO_SERVER_URL") ?? DefaultServerUrl;
            var host = new Host(url);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The '#' test is on the untrimmed line, so "  # note" is run as a command and
                // reported as unknown.
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                Console.Write(host.Run(line));
            }
        }

        /// <summary>Runs one command and returns what it prints.</summary>
        public string Run(string line)
        {
            // Empty entries are dropped, so repeated spaces don't shift the arguments. A line of
            // spaces alone gives no words, and words[0] then throws IndexOutOfRangeException,
            // which becomes an error line.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Only the four exception kinds in the filter become "error:" lines, and any other
            // ends Main. A throw inside a method called by click arrives as a
            // TargetInvocationException, which is not among them.
            try
            {
                // The forms are show; wait SECONDS; drag FROM TO; tap POINT; look DX DY; click
                // TYPE[#N] METHOD ARGS. Missing arguments end in IndexOutOfRangeException and bad
                // numbers in FormatException.
                switch (words[0])
                {
                    case "show": return Show();
                    // The invariant culture makes "0.5" parse the same under any locale.
                    case "wait": Engine.Advance(float.Parse(words[1], CultureInfo.InvariantCulture)); return "";
                    case "drag": return Input(() => Drag(words[1], words[2]));
                    // The point is looked up inside the lambda, so an unknown id throws before
                    // Engine.Step and no frame passes.
                    case "tap": return Input(() => Tap(Point(words[1])));
                    case "look": return Look(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                    case "click": return Input(() => Click(words[1], words[2], words.Skip(3).ToArray()));
                    default: return "unknown command: " + words[0] + "\n";
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is InvalidOperationException)
            {
                return "error: " + e.Message + "\n";
            }
        }

        /// <summary>An input event happens within a frame.</summary>
        static string Input(Action input)
        {
            // If the event throws, Engine.Step is skipped and the exception goes on to Run's
            // filter.
            input();
            Engine.Step();
            return "";
        }

        static void Send<T>(GameObject target, Action<T> call)
        {
            // Objects without a component implementing T are skipped without error.
            var handler = target.GetComponent<T>();
            if (handler != null) call(handler);
        }

        /// <summary>
        /// The last child of the game object is taken as the board, and with no children there is
        /// none.
        /// </summary>
        Transform Board => scene.game.transform.childCount == 0 ? null : scene.game.transform.GetChild(scene.game.transform.childCount - 1);

        /// <summary>
        /// An empty array when there is no board lets show and the lookups run before any level is
        /// built.
        /// </summary>
        PointController[] Points => Board == null ? new PointController[0] : Board.GetComponentsInChildren<PointController>();

        PointController Point(string id) =>
            Points.FirstOrDefault(p => p.pointId == id) ?? throw new ArgumentException("no point " + id);

        /// <summary>
        /// Only active children count, in sibling order, so slot numbers skip hidden rings. With
        /// children A active, B inactive and C active, slot 1 is C.
        /// </summary>
        UiDragController[] BarRings => Enumerable.Range(0, scene.bar.transform.childCount)
            .Select(i => scene.bar.transform.GetChild(i)).Where(t => t.gameObject.activeSelf)
            .Select(t => t.GetComponent<UiDragController>()).ToArray();

        Vector2 ScreenOf(PointController point) => scene.camera.WorldToScreenPoint(point.transform.position);

        /// <summary>FROM a bar slot or a point, TO a point or "-": begin drag, enter TO, drop.</summary>
        void Drag(string from, string to)
        {
            var e = new PointerEventData();
            // FROM is tried as a point id first and only then parsed as a slot, so a non-numeric
            // id that names no point ends in a FormatException.
            var fromPoint = Points.FirstOrDefault(p => p.pointId == from);
            // ElementAtOrDefault gives null for a slot past the end or below zero, which becomes
            // the ArgumentException.
            var source = fromPoint != null ? fromPoint.gameObject : BarRings.ElementAtOrDefault(int.Parse(from))?.gameObject
                ?? throw new ArgumentException("no bar slot " + from);
            e.position = source.transform.position;
            // Only a point is entered and exited around its begin drag.
            // PointController.OnPointerEnter sets the controller's Pointcon to it, and the exit
            // clears Pointcon before the target is entered.
            if (fromPoint != null) Send<IPointerEnterHandler>(source, h => h.OnPointerEnter(e));
            // This is set before OnBeginDrag because PointController.OnBeginDrag replaces it with
            // the ring it lifts, so the drag and end-drag below reach that ring. An empty point
            // keeps pointerDrag on itself and, having no drag handlers, gets nothing more.
            e.pointerDrag = source;
            Send<IBeginDragHandler>(source, h => h.OnBeginDrag(e));
            if (fromPoint != null) Send<IPointerExitHandler>(source, h => h.OnPointerExit(e));
            var target = to == "-" ? null : Point(to);
            // With "-", the drop goes to a fixed screen position and no point is entered, so
            // Pointcon stays cleared.
            e.position = target == null ? new Vector2(540, 1800) : ScreenOf(target);
            // The target is entered before OnDrag and OnEndDrag, so Pointcon names it while the
            // ring handles the drop, and it is exited only afterwards.
            if (target != null) Send<IPointerEnterHandler>(target.gameObject, h => h.OnPointerEnter(e));
            Send<IDragHandler>(e.pointerDrag, h => h.OnDrag(e));
            Send<IEndDragHandler>(e.pointerDrag, h => h.OnEndDrag(e));
            if (target != null) Send<IPointerExitHandler>(target.gameObject, h => h.OnPointerExit(e));
        }

        void Tap(PointController point)
        {
            // The click sees Pointcon set and turns the ring placed there, and the exit then
            // clears Pointcon.
            var e = new PointerEventData { position = ScreenOf(point) };
            Send<IPointerEnterHandler>(point.gameObject, h => h.OnPointerEnter(e));
            Send<IPointerClickHandler>(point.gameObject, h => h.OnPointerClick(e));
            Send<IPointerExitHandler>(point.gameObject, h => h.OnPointerExit(e));
        }

        /// <summary>A drag on the watch view that lasts one frame.</summary>
        string Look(float dx, float dy)
        {
            // activeInHierarchy also refuses a watch view under a hidden parent.
            if (!scene.watch.gameObject.activeInHierarchy) return "the watch view is not showing\n";
            var e = new PointerEventData { delta = new Vector2(dx, dy) };
            Send<IDragHandler>(scene.watch.gameObject, h => h.OnDrag(e));
            // The step lets one frame run while the drag is still open.
            Engine.Step();
            Send<IEndDragHandler>(scene.watch.gameObject, h => h.OnEndDrag(e));
            return "";
        }

        /// <summary>A Button's click on a public method of the N-th (from 0) active component of that type.</summary>
        static void Click(string target, string method, string[] args)
        {
            // TARGET is "Type" or "Type#N"; without '#', N is 0.
            var parts = target.Split('#');
            // The name is looked up, case-sensitively, in the assembly that holds GameController,
            // under meldario.
            var type = typeof(GameController).Assembly.GetType("meldario." + parts[0]) ?? throw new ArgumentException("no type " + parts[0]);
            // FindObjectsOfType leaves out inactive objects, and the exact-type test drops
            // subclasses, so "HuanButtonController#0" never picks a RodeButtonController.
            var component = UnityEngine.Object.FindObjectsOfType(type).Where(c => c.GetType() == type).ElementAtOrDefault(parts.Length > 1 ? int.Parse(parts[1]) : 0)
                ?? throw new ArgumentException("no active " + target);
            // Pack buttons match too, since RodeButtonController derives from
            // HuanButtonController.
            if (component is HuanButtonController shopButton && !shopButton.button.gameObject.activeInHierarchy)
            {
                throw new ArgumentException(target + "'s button is hidden");
            }
            // The first public method with that name and that many parameters is called, so
            // overloads with the same count are not told apart by type.
            var m = type.GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length)
                ?? throw new ArgumentException("no method " + method + " taking " + args.Length);
            // Enum arguments are parsed by name, ignoring case, and the rest go through
            // Convert.ChangeType. For example, "3" becomes an int 3 for an int parameter.
            var values = m.GetParameters().Select((p, i) => p.ParameterType.IsEnum
                ? Enum.Parse(p.ParameterType, args[i], true)
                : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            m.Invoke(component, values);
        }

        static string OnOff(GameObject go) => go.activeInHierarchy ? "shows" : "hidden";

        /// <summary>What the screen shows.</summary>
        public string Show()
        {
            var o = new StringWriter();
            // The view reads "game" only while GameButton's local y is above 0, so at its built y
            // of -413 it reads "watch". The camera direction is its rotation applied to forward.
            o.WriteLine($"view: {(scene.gameManager.GameButton.localPosition.y > 0 ? "game" : "watch")}, camera looking {scene.camera.transform.rotation * Vector3.forward}, game panel at {scene.gameManager.GameUi.localPosition}, illustrations panel at {scene.gameManager.tujianUI.localPosition}");
            o.WriteLine($"level: {scene.levelText.text} gold: {scene.goldText.text} price: {scene.priceText.text}");
            foreach (var p in Points)
            {
                // Each sector prints its color id, or "-" while its MeshRenderer is disabled.
                var sectors = p.circular.GetComponentsInChildren<CricularMesh>()
                    .Select(m => m.GetComponent<MeshRenderer>().enabled ? m.color : "-");
                o.WriteLine($"point {p.pointId} type {p.type} at {ScreenOf(p)}: [{string.Join(",", sectors)}]{(p.lightCircule.gameObject.activeSelf ? " highlighted" : "")}");
            }
            // Only the first line object of each lineId is printed. A link reads "lit" when its
            // light image's alpha is above 0.5.
            foreach (var link in (Board == null ? new LineController[0] : Board.GetComponentsInChildren<LineController>()).GroupBy(l => l.lineId).Select(g => g.First()))
            {
                o.WriteLine($"link {link.lineId}: {link.lineColor1 ?? "-"} to {link.lineColor2 ?? "-"}, {(link.lightImage.color.a > 0.5f ? "lit" : "dark")}");
            }
            // Each ring carries its index in BarRings, the same slot number that drag takes.
            o.WriteLine("bar: " + string.Join(" ", BarRings.Select((r, i) => $"{i}:[{string.Join(",", r.colors)}]")));
            o.WriteLine($"complete panel {OnOff(scene.complete.gameObject)}, shop {OnOff(scene.shop)}, mask {OnOff(scene.mask)}");
            o.WriteLine($"finger {OnOff(scene.tutorial.finger.gameObject)} at {(Vector2)scene.tutorial.finger.position}, click marker {OnOff(scene.tutorial.fingerClick.gameObject)} at {(Vector2)scene.tutorial.fingerClick.position}");
            if (scene.tip.gameObject.activeSelf)
            {
                // The tip names the point whose projected position lies nearest tip.position. With
                // no points it prints an empty id.
                var point = Points.OrderBy(p => Vector3.Distance(scene.camera.WorldToScreenPoint(p.transform.position), scene.tip.position)).FirstOrDefault();
                // The solution comes from the last child of tipPoint. While only the built Frame
                // is there, the list is empty.
                var solution = scene.tipPoint.GetChild(scene.tipPoint.childCount - 1).GetComponentsInChildren<CricularMesh>().Select(m => m.color);
                o.WriteLine($"tip shows point {point?.pointId}: [{string.Join(",", solution)}] ({scene.tip.GetComponent<Animator>().lastPlayed})");
            }
            // current outranks locked and locked outranks owned, so a button with nowSelect hidden
            // and noHave showing prints "id:locked".
            string State(HuanButtonController b) => $"{b.rodeId}:{(b.nowSelect.activeSelf ? "current" : b.noHave.activeSelf ? "locked" : "owned")}";
            if (scene.shop.activeSelf)
            {
                o.WriteLine("packs: " + string.Join(" ", scene.packs.Select(State)));
                o.WriteLine("skins: " + string.Join(" ", scene.skins.Select(State)));
            }
            o.WriteLine($"illustrations: {scene.illustrate.transform.childCount}");
            return o.ToString();
        }
    }
}
