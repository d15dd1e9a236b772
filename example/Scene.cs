// The start's scene: what the scene file would hold, built from the game's own classes.
using System;
using System.Collections.Generic;
using System.Linq;
using meldario;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Holds every built object that Host reads or drives, all filled by Make. packs and skins keep
    /// the shop buttons in id order.
    /// </summary>
    public class Scene
    {
        public Camera camera;
        public GameManager gameManager;
        public GameController game;
        public NetworkController network;
        public IllustrateController illustrate;
        public DragHandlerGrid bar;
        public JiaochengController tutorial;
        public CompleteController complete;
        public AudioSourceController audio;
        public watchDragController watch;
        public RectTransform tip;
        public Transform tipPoint;
        public GameObject shop, mask;
        public Text levelText, goldText, priceText;
        public List<RodeButtonController> packs = new List<RodeButtonController>();
        public List<HuanButtonController> skins = new List<HuanButtonController>();

        /// <summary>
        /// Sets both the number of skin buttons and the number of tou and shoubing sprites, so they
        /// line up by index.
        /// </summary>
        public const int SkinCount = 3;

        /// <summary>
        /// SetParent with false keeps the new object's local values, so it sits at its parent's
        /// local origin. UI objects get their RectTransform when they are created, and a null
        /// parent makes a root object.
        /// </summary>
        static GameObject Obj(string name, Transform parent, bool active = true, bool ui = false)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        static T Add<T>(string name, Transform parent, bool active = true, bool ui = false) where T : Component =>
            Obj(name, parent, active, ui).AddComponent<T>();

        static RectTransform Ui(string name, Transform parent, Vector3 position, bool active = true)
        {
            // The cast holds because Obj, given ui true, creates the object with a RectTransform.
            var t = (RectTransform)Obj(name, parent, active, true).transform;
            t.localPosition = position;
            return t;
        }

        /// <summary>Builds the scene; its objects wake once all of it is there.</summary>
        public static Scene Build(string serverUrl)
        {
            // Make fills the fields of s inside Engine.Load, and Host reads everything through s.
            var s = new Scene();
            Engine.Load(() => s.Make(serverUrl));
            return s;
        }

        void Make(string serverUrl)
        {
            camera = Add<Camera>("Main Camera", null);
            camera.orthographicSize = 27.5f;
            camera.transform.localPosition = new Vector3(0, 30, 0);

            var youmeng = Add<YoumengController>("Youmeng", null);
            network = Add<NetworkController>("Network", null);
            network.url = serverUrl;
            audio = Add<AudioSourceController>("Audio", null);
            // The AudioSource sits on the same object, so playAudio has one to play on.
            audio.audioSource = audio.gameObject.AddComponent<AudioSource>();

            // Prefabs stay under an inactive holder.
            var prefabs = Obj("Prefabs", null, false).transform;
            var canvas = Ui("Canvas", null, new Vector3(540, 960, 0));

            // GameController starts inactive and at zero scale. Host takes its last child as the
            // board, and GameManager gets its transform below.
            game = Add<GameController>("GameController", null, false);
            game.transform.localScale = Vector3.zero;
            game.youmeng = youmeng;
            game.pointPrefab = MakePoint(prefabs);
            game.linePrefab = MakeLine(prefabs);
            // CricularMesh fetches MeshFilter and MeshRenderer with GetComponent. Without them,
            // CreateMesh, activeChange and setColor would fail.
            var sector = Obj("sector", prefabs);
            sector.AddComponent<CricularMesh>();
            sector.AddComponent<MeshFilter>();
            sector.AddComponent<MeshRenderer>();
            game.circularMesh = sector;
            game.lightPrefab = Obj("spark", prefabs);
            Add<SpriteRenderer>("glow", game.lightPrefab.transform);
            game.backGroundPrefab = Add<SpriteRenderer>("background", prefabs).gameObject;
            // n runs from 1 to 4, so the entry at index 0 has one segment and "ring3" has segments
            // 0 to 2. UiDragController.setColor colors one segment per color, so a ring needs at
            // least as many segments as colors.
            game.uiPrefab = Enumerable.Range(1, 4).Select(n => MakeRing(prefabs, n)).ToList();
            // The names run from tou0 to tou2 and from shoubing0 to shoubing2, one of each per
            // skin.
            game.touRenders = Enumerable.Range(0, SkinCount).Select(i => new Sprite { name = "tou" + i }).ToList();
            game.shoubingRenders = Enumerable.Range(0, SkinCount).Select(i => new Sprite { name = "shoubing" + i }).ToList();
            game.audioSourceController = audio;
            game.nextLevelAudio = new AudioClip { name = "nextLevel" };

            // The bar is both uiParent and dranButtonGrid, and Host reads its active children as
            // the ring slots.
            bar = Add<DragHandlerGrid>("RingBar", canvas, true, true);
            bar.transform.localPosition = new Vector3(-300, -760, 0);
            game.uiParent = bar.transform;
            game.dranButtonGrid = bar;
            levelText = Add<Text>("LevelText", canvas, true, true);
            game.levelText = levelText;
            goldText = Add<Text>("GoldText", canvas, true, true);

            // The tip starts hidden, so show prints no tip line until it is activated; show also
            // reads the Animator added here.
            tip = Ui("Tip", canvas, Vector3.zero, false);
            Ui("ArrowLeft", tip, new Vector3(-80, 0, 0));
            Ui("ArrowRight", tip, new Vector3(80, 0, 0));
            game.tipRect = tip;
            game.tipAnimator = tip.gameObject.AddComponent<Animator>();
            // Frame is tipPoint's first child, while show reads the solution from the last child.
            tipPoint = Ui("TipPoint", canvas, new Vector3(0, 600, 0));
            Ui("Frame", tipPoint, Vector3.zero);
            game.tipPoint = tipPoint;

            // The finger and the click marker start hidden, and the tutorial shares the bar and
            // the canvas.
            tutorial = Add<JiaochengController>("Tutorial", canvas, true, true);
            tutorial.finger = Ui("Finger", canvas, Vector3.zero, false);
            tutorial.fingerClick = Ui("FingerClick", canvas, Vector3.zero, false);
            tutorial.buttonParent = bar.transform;
            tutorial.canvas = canvas;
            game.jiaocheng = tutorial;

            gameManager = Add<GameManager>("GameManager", null);
            // The panel starts hidden; CompleteController.LevelComplete shows it and Next hides it
            // again.
            complete = Add<CompleteController>("CompletePanel", canvas, false, true);
            complete.controller = game;
            complete.gameManager = gameManager;
            game.completeController = complete;
            mask = Ui("Mask", canvas, Vector3.zero, false).gameObject;
            game.uiMask = mask;

            watch = Add<watchDragController>("WatchDrag", canvas, true, true);
            shop = Ui("Shop", canvas, new Vector3(0, 500, 0), false).gameObject;
            game.shopObj = shop;
            var packRow = Ui("Packs", shop.transform, Vector3.zero);
            // Pack ids run from 0 to 11 and skin ids from 0 to 2. MakeShopButton reads game, so
            // these calls must come after game is created.
            for (int i = 0; i < 12; i++) packs.Add(MakeShopButton<RodeButtonController>(packRow, i));
            var skinRow = Ui("Skins", shop.transform, new Vector3(0, -200, 0));
            for (int i = 0; i < SkinCount; i++) skins.Add(MakeShopButton<HuanButtonController>(skinRow, i));
            // The price text lives inside the shop and also serves as gameManager's useGoldText.
            priceText = Add<Text>("Price", shop.transform, true, true);
            priceText.gameObject.AddComponent<GoldTextController>();
            // Range(5, 7) yields 5 to 11, so there are seven hidden masks, BackgroundMask5 to
            // BackgroundMask11, at list indexes 0 to 6.
            game.backGroundMask = Enumerable.Range(5, 7).Select(i => Ui("BackgroundMask" + i, canvas, Vector3.zero, false).gameObject).ToList();

            gameManager.goldText = goldText;
            gameManager.mainCamera = camera;
            gameManager.GameUi = Ui("GameUi", canvas, new Vector3(0, -1400, 0));
            // Show reads the view from this button's local y, which starts at -413.
            gameManager.GameButton = Ui("GameButton", canvas, new Vector3(0, -413, 90));
            gameManager.tujianUI = Ui("TujianUi", canvas, Vector3.zero);
            gameManager.tujianButton = Ui("TujianButton", canvas, new Vector3(0, -700, 0));
            gameManager.watchDrag = watch;
            gameManager.gameController = game.transform;
            gameManager.shopUi = shop;
            // GameManager gets the same list object as packs, so both see the same twelve buttons.
            gameManager.guanziButtonControllers = packs;
            gameManager.uiMask = mask;
            gameManager.useGoldText = priceText;
            gameManager.youmeng = youmeng;

            illustrate = Add<IllustrateController>("Illustrations", null);
            illustrate.transform.localPosition = new Vector3(0, 30, 40);
            // Both illustration prefabs sit under the inactive holder.
            illustrate.lightPoint = Add<SpriteRenderer>("lightPoint", prefabs).gameObject;
            illustrate.IllustratedLine = Add<SpriteRenderer>("IllustratedLine", prefabs).gameObject;
        }

        static GameObject MakePoint(Transform prefabs)
        {
            var point = Add<PointController>("point", prefabs);
            // PointController.Initialization finds this child by the name "stand", so the name has
            // to stay.
            Add<SpriteRenderer>("stand", point.transform);
            point.circular = Obj("circle", point.transform).transform;
            point.shuMask = Add<SpriteRenderer>("shu", point.transform).transform;
            point.hengMask = Add<SpriteRenderer>("heng", point.transform).transform;
            // The highlight starts hidden; show prints "highlighted" only while this object is
            // itself active.
            point.lightCircule = Add<SpriteRenderer>("highlight", point.transform, false).transform;
            return point.gameObject;
        }

        static GameObject MakeLine(Transform prefabs)
        {
            var line = Add<LineController>("line", prefabs);
            line.noLigth = Add<SpriteRenderer>("dark", line.transform);
            line.lightImage = Add<SpriteRenderer>("light", line.transform);
            // Alpha 0 is below show's 0.5 threshold, so each link reads "dark" until its light
            // image is raised.
            line.lightImage.color = new Color(1, 1, 1, 0);
            Obj("end", line.transform);
            return line.gameObject;
        }

        static GameObject MakeRing(Transform prefabs, int size)
        {
            var ring = Add<UiDragController>("ring" + size, prefabs, true, true);
            // dian starts active and tietu starts hidden.
            ring.dian = Add<Image>("dian", ring.transform, true, true);
            ring.tietu = Add<Image>("tietu", ring.transform, false, true);
            // There is one Image per segment, named from segment0 upward.
            ring.segments = Enumerable.Range(0, size).Select(i => Add<Image>("segment" + i, ring.transform, true, true)).ToList();
            return ring.gameObject;
        }

        /// <summary>Children: 0 the button, 1 the lock, 2 the lottery's flash, 3 the current marker.</summary>
        T MakeShopButton<T>(Transform row, int id) where T : HuanButtonController
        {
            // The constraint lets RodeButtonController use this maker too, with names such as
            // RodeButtonController0.
            var b = Add<T>(typeof(T).Name + id, row, true, true);
            // Buttons stand 100 apart from x -550: id 0 at -550, id 3 at -250, id 11 at 550.
            b.transform.localPosition = new Vector3(-550 + 100 * id, 0, 0);
            b.rodeId = id;
            b.button = Add<Button>("Button", b.transform, true, true);
            // NoHave starts showing and NowSelect starts hidden, so every button reads "locked" in
            // show until that changes.
            b.noHave = Ui("NoHave", b.transform, Vector3.zero).gameObject;
            b.selectImage = Ui("Select", b.transform, Vector3.zero, false).gameObject;
            b.nowSelect = Ui("NowSelect", b.transform, Vector3.zero, false).gameObject;
            b.controller = game;
            return b;
        }
    }
}
