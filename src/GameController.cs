/*
 * Runs one puzzle board: it loads levels from LevelData, builds points, link segments and coloured
 * ring sectors under a new child transform, and slides each new board in while the old one slides
 * out. Players drop or rotate ring buttons (UiDragController) on a selected point. Ring colour i
 * goes to sector i and to that point's end of the link towards its i-th neighbour in angle-sorted
 * order, after which LineComplite lights or dims the link and checks every link for a win. Shared
 * dictionaries keyed by point id or by link-id string tie points, neighbours, sectors and segments
 * together. loadData must fill them before any placement, hint or highlight call, and ResetData
 * replaces them before the next level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace meldario {
    /// <summary>
    /// Holds all board state in one component; points and ring buttons receive a reference to it
    /// through their controller field, set in loadData and ResetUIButtons.
    /// </summary>
    public class GameController : MonoBehaviour {
        /// <summary>
        /// Analytics receiver: loadData reports a level start with 0, and LineComplite reports the
        /// finished level with 1 and then the next index through GameComplete.
        /// </summary>
        public YoumengController youmeng;
        /// <summary>
        /// 选中的point
        /// </summary>
        private PointController pointcon;
        /// <summary>
        /// LineComplite calls LevelComplete on it once every link matches.
        /// </summary>
        public CompleteController completeController;
        /// <summary>
        /// point
        /// </summary>
        public GameObject pointPrefab;
        /// <summary>
        /// line
        /// </summary>
        public GameObject linePrefab;
        /// <summary>
        /// circularMesh
        /// </summary>
        public GameObject circularMesh;
        /// <summary>
        /// lightPrefab
        /// </summary>
        public GameObject lightPrefab;
        /// <summary>
        /// backGround
        /// </summary>
        public GameObject backGroundPrefab;
        /// <summary>
        /// uiParent
        /// </summary>
        public Transform uiParent;
        /// <summary>
        /// uiPrefab
        /// </summary>
        public List<GameObject> uiPrefab;
        /// <summary>
        /// 当前关卡
        /// </summary>
        public Text levelText;
        /// <summary>
        /// backGroundMask
        /// </summary>
        public List<GameObject> backGroundMask;
        /// <summary>
        /// 教程
        /// </summary>
        public JiaochengController jiaocheng;
        /// <summary>
        /// 头图片
        /// </summary>
        public List<Sprite> touRenders;
        /// <summary>
        /// 手柄贴图
        /// </summary>
        public List<Sprite> shoubingRenders;
        /// <summary>
        /// string, PointController
        /// </summary>
        private Dictionary<string, PointController> pointControlDict = null;
        /// <summary>
        /// string, Transform
        /// </summary>
        private Dictionary<string, Transform> pointTranDict = null;
        /// <summary>
        /// string, List<string>
        /// </summary>
        private Dictionary<string, List<string>> pointToPointDict = null;
        /// <summary>
        /// lines
        /// </summary>
        private Dictionary<string, List<LineController>> lineDict = null;
        /// <summary>
        /// lines
        /// </summary>
        private Dictionary<string, float> lineAngle = null;
        /// <summary>
        /// meshDict
        /// </summary>
        private Dictionary<string, List<CricularMesh>> meshDict = null;
        /// <summary>
        /// onDragControllers
        /// </summary>
        public List<UiDragController> onDragControllers;
        private string[] colors;
        private new Camera camera;
        /// <summary>
        /// Level index captured by loadData; LineComplite advances the stored preference but leaves
        /// this field alone, so tutorial checks keep referring to the level on screen until the
        /// next loadData.
        /// </summary>
        private int nowLevelIndex;
        /// <summary>
        /// Active from the start to the end of ChangeStar.
        /// </summary>
        public GameObject uiMask;
        public DragHandlerGrid dranButtonGrid;
        public AudioSourceController audioSourceController;
        public AudioClip nextLevelAudio;
        public GameObject shopObj;
        /// <summary>
        /// 数据
        /// </summary>
        private List<LevelJson> data;
        /// <summary>
        /// Used once, in Awake, to read the level list into data.
        /// </summary>
        private LevelData levelData = new LevelData();
        /// <summary>
        /// Selected target point; UIsetPointColor does nothing while it is null, and both
        /// UIsetPointColor and DefaultPointColor clear it after use.
        /// </summary>
        public PointController Pointcon {
            get {
                return pointcon;
            }
            set {
                pointcon = value;
            }
        }
        /// <summary>
        /// Parent for the hint's cloned stand and circle; GetTip keeps child 0 and replaces
        /// children 1 and 2 on every new hint.
        /// </summary>
        public Transform tipPoint;
        /// <summary>
        /// Screen-space hint frame placed over the hinted point; TipClose hides it.
        /// </summary>
        public RectTransform tipRect;
        public Animator tipAnimator;

        private float cameraSize = 27.5f;
        /// <summary>
        /// Creates every lookup dictionary and reads all levels once; the preferences guanzi0 and
        /// huan0 are forced to 1 on every start, before anything reads them.
        /// </summary>
        private void Awake() {
            PlayerPrefs.SetInt("guanzi0", 1);
            PlayerPrefs.SetInt("huan0", 1);
            pointControlDict = new Dictionary<string, PointController>();
            pointToPointDict = new Dictionary<string, List<string>>();
            pointTranDict = new Dictionary<string, Transform>();
            lineDict = new Dictionary<string, List<LineController>>();
            lineAngle = new Dictionary<string, float>();
            meshDict = new Dictionary<string, List<CricularMesh>>();
            onDragControllers = new List<UiDragController>();
            camera = Camera.main;
            data = levelData.ReadJson();
        }
        /// <summary>
        /// Entry point for the first board; ChangeStar loads the level saved under levelIndex and
        /// runs the slide-in.
        /// </summary>
        public void StartGame() {
            StartCoroutine(ChangeStar());
        }

        /// <summary>
        /// Picks one movable point (type "0") to hint at. Points are grouped by ring size, which is
        /// the count of comma-separated target colours, and scored as described below. The group
        /// with the highest need is chosen, then the neediest point in it. Copies of that point's
        /// stand and circle, coloured with its target colours, are then shown beside a hint frame
        /// placed over it.
        /// </summary>
        public void GetTip() {
            Dictionary<int, List<PointController>> _splitPoint = new Dictionary<int, List<PointController>>();
            Dictionary<PointController, int> _scores = new Dictionary<PointController, int>();
            int returnColorCount = 0;
            int compareCount = 0;
            foreach (var item in pointControlDict) {
                if (item.Value.type == "0") {
                    var hint = item.Value.colors.Split(',');
                    List<PointController> dictFlg0 = null;
                    _splitPoint.TryGetValue(hint.Length, out dictFlg0);
                    if (dictFlg0 == null) {
                        dictFlg0 = new List<PointController>();
                    }
                    dictFlg0.Add(item.Value);
                    _splitPoint[hint.Length] = dictFlg0;

                    // Each movable point gets a score in _scores: empty is ring size plus one,
                    // correct is 0, right ring but wrong turn is 1, wrong ring is ring size. A
                    // larger score marks a point that needs more work.
                    if (item.Value.UiObj == null) {
                        _scores[item.Value] = hint.Length + 1;
                    }
                    else {
                        // Join followed by Split makes a new array, so the rotation test below
                        // never rotates the placed ring's own colour array.
                        var colors = string.Join(",", item.Value.UiObj.GetComponent<UiDragController>().colors).Split(',');
                        if (string.Join(",", hint) == string.Join(",", colors)) {
                            _scores[item.Value] = 0;
                            Debug.Log(item.Key);
                        }
                        else {
                            // Rotates the copy left one step per pass, up to its length, looking
                            // for a match; for target a,b,c and placed c,a,b, one step gives a,b,c
                            // and the score is 1.
                            bool pdFlg = false;
                            for (int i = 0; i < colors.Length; i++) {
                                string flg = colors[0];
                                for (int j = 0; j < colors.Length; j++) {
                                    if (j == colors.Length - 1) {
                                        colors[j] = flg;
                                    }
                                    else {
                                        colors[j] = colors[j + 1];
                                    }
                                }
                                if (string.Join(",", hint) == string.Join(",", colors)) {
                                    pdFlg = true;
                                    break;
                                }
                            }
                            if (pdFlg) {
                                _scores[item.Value] = 1;
                            }
                            else {
                                _scores[item.Value] = hint.Length;
                            }
                        }
                    }
                }
            }
            // Rates ring sizes 4 down to 1. A lone point gives its own score, and a group gives
            // its size times its worst score. Two size-3 points scored 4 and 0 rate 8 and beat one
            // size-2 point scored 2. A later size wins only with a strictly higher rating, so ties
            // keep the larger ring size. Sizes above 4 are never rated.
            for (int i = 4; i > 0; i--) {
                List<PointController> dictFlg0 = null;
                _splitPoint.TryGetValue(i, out dictFlg0);
                if (dictFlg0 != null) {
                    int sizeScore = 0;
                    if (dictFlg0.Count == 1) {
                        sizeScore = _scores[dictFlg0[0]];
                    }
                    else if (dictFlg0.Count > 1) {
                        int maxCount = 0;
                        foreach (var item1 in dictFlg0) {
                            if (_scores[item1] > maxCount) {
                                maxCount = _scores[item1];
                            }
                        }
                        Debug.Log(maxCount);
                        Debug.Log(i);
                        sizeScore = dictFlg0.Count * maxCount;
                    }
                    if (sizeScore > compareCount) {
                        compareCount = sizeScore;
                        returnColorCount = i;
                    }
                }
            }
            // If every rating stayed 0, returnColorCount is still 0; Split always yields at least
            // one entry, so no group has that size and no hint is shown.
            List<PointController> dictFlg = null;
            _splitPoint.TryGetValue(returnColorCount, out dictFlg);
            if (dictFlg == null) {
                return;
            }
            // Takes the first point with the highest score in the group; that score is above 0
            // because the group's rating was, so _tipPoint ends up set.
            int _max = 0;
            PointController _tipPoint = null;
            foreach (var item1 in dictFlg) {
                if (_max < _scores[item1]) {
                    _max = _scores[item1];
                    _tipPoint = item1;
                }
            }
            // Removes the two clones left by the previous hint, keeping child 0.
            if (tipPoint.childCount > 1) {
                Destroy(tipPoint.GetChild(2).gameObject);
                Destroy(tipPoint.GetChild(1).gameObject);
            }
            // Remembered so that UIsetPointColor can close or shake the hint after later
            // placements.
            nowTipPointController = _tipPoint;
            var obj = Instantiate(_tipPoint.transform.Find("stand").gameObject, tipPoint);
            obj.SetActive(true);
            obj.layer = 5;
            var obj2 = Instantiate(_tipPoint.transform.Find("circle").gameObject, tipPoint);
            obj2.SetActive(true);
            obj2.layer = 5;
            obj2.transform.localScale = new Vector3(1.1f, 1, 1.1f);
            var mesh = obj2.GetComponentsInChildren<CricularMesh>();
            // Target colour i goes to the i-th CricularMesh found under the cloned circle.
            var cs = _tipPoint.colors.Split(',');
            for (int i = 0; i < cs.Length; i++) {
                mesh[i].CreateMesh();
                mesh[i].activeChange(true);
                mesh[i].setColor(cs[i]);
            }
            // Places the frame at the point's screen position; a point with positive x shows child
            // 1 of the frame, and any other point shows child 0.
            tipRect.position = Camera.main.WorldToScreenPoint(_tipPoint.transform.position);
            tipRect.gameObject.SetActive(true);
            tipAnimator.Play("Open");
            if (_tipPoint.transform.position.x > 0) {
                tipRect.transform.GetChild(0).gameObject.SetActive(false);
                tipRect.transform.GetChild(1).gameObject.SetActive(true);
            }
            else {
                tipRect.transform.GetChild(0).gameObject.SetActive(true);
                tipRect.transform.GetChild(1).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Starts the ambient light effect each time the object is enabled.
        /// </summary>
        private void OnEnable() {
            StartCoroutine(texiao());
        }

        /// <summary>
        /// Endless ambient loop. Every 1 to 3 seconds it visits each link whose ends match or carry
        /// the wildcard "999", and each segment of that link has a 1 in 5 chance of sending a light
        /// along it in a random direction. The colour is lineColor1 unless that is "999", in which
        /// case lineColor2 is used. Only the first segment is read, because placement writes the
        /// same colours to all segments of a link.
        /// </summary>
        public IEnumerator texiao() {
            while (true) {
                yield return new WaitForSeconds(Random.Range(1f, 3f));
                foreach (var item in lineDict) {
                    if (item.Value[0].lineColor1 != null && item.Value[0].lineColor2 != null) {
                        if (item.Value[0].lineColor1 == item.Value[0].lineColor2 || item.Value[0].lineColor1 == "999" || item.Value[0].lineColor2 == "999") {
                            var flg = item.Key.Split(',');
                            string color = item.Value[0].lineColor1;
                            if (item.Value[0].lineColor1 == "999") {
                                color = item.Value[0].lineColor2;
                            }
                            for (int i = 0; i < flg.Length - 1; i++) {
                                if (Random.Range(0, 5) == 0) {
                                    if (Random.Range(0, 2) == 0) {
                                        StartCoroutine(lighting(pointTranDict[flg[i]].position, pointTranDict[flg[i + 1]].position, color));
                                    }
                                    else {
                                        StartCoroutine(lighting(pointTranDict[flg[i + 1]].position, pointTranDict[flg[i]].position, color));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves one light sprite from startPos to endPos in 0.3 seconds and then destroys it; 3.33
        /// times the elapsed time reaches about 1 at 0.3, and Lerp clamps anything beyond 1. An
        /// empty colour produces nothing.
        /// </summary>
        public IEnumerator lighting(Vector3 startPos, Vector3 endPos, string color) {
            if (color != "") {
                var tranFlg = Instantiate(lightPrefab, startPos, Quaternion.Euler(new Vector3(0, Angle_360(endPos - startPos, Vector3.right), 0))).transform;
                tranFlg.LookAt(endPos);
                tranFlg.GetChild(0).GetComponent<SpriteRenderer>().color = ColorDirectory.GetColor(color);
                float time1 = 0;
                while (time1 < 0.3f) {
                    tranFlg.position = Vector3.Lerp(startPos, endPos, 3.33f * time1);
                    time1 += Time.fixedDeltaTime;
                    yield return new WaitForFixedUpdate();
                }
                Destroy(tranFlg.gameObject);
            }
        }
        /// <summary>
        /// Prepares the next level: fresh dictionaries drop every reference to the old board, the
        /// ring buttons are destroyed, and ChangeStar builds the new board while the old one slides
        /// out.
        /// </summary>
        public void ResetData() {
            pointControlDict = new Dictionary<string, PointController>();
            pointToPointDict = new Dictionary<string, List<string>>();
            pointTranDict = new Dictionary<string, Transform>();
            lineDict = new Dictionary<string, List<LineController>>();
            lineAngle = new Dictionary<string, float>();
            meshDict = new Dictionary<string, List<CricularMesh>>();
            int childCount = uiParent.childCount;
            // Destroy takes effect at the end of the frame, so GetChild(i) still finds every child
            // while this loop runs.
            for (int i = 0; i < childCount; i++) {
                Destroy(uiParent.GetChild(i).gameObject);
            }
            StartCoroutine(ChangeStar());

        }
        /// <summary>
        /// Level transition coroutine. loadData adds the new board as the last child, so childCount
        /// is 1 for the first board and 2 when an old board exists. Phase one moves the new board
        /// from z -40 toward z 10 and, if an old board exists, moves it from 0 to 40. Two easing
        /// phases then bring the new board to -2 and finally to 0. Afterwards the old board is
        /// destroyed and a tutorial step or the shop follows.
        /// </summary>
        IEnumerator ChangeStar() {
            uiMask.SetActive(true);
            loadData();
            audioSourceController.playAudio(nextLevelAudio);
            int childCount = transform.childCount;
            float time = 0;
            Vector3 endPos = new Vector3(0, 0, 40);
            Vector3 startPos = new Vector3(0, 0, -40);
            Vector3 lastPos = new Vector3(0, 0, 10);
            Vector3 lastPos1 = new Vector3(0, 0, -2);
            // 3.33 times the elapsed time reaches about 1 at 0.3 seconds, so phase one ends with
            // both boards near their targets.
            while (time < 0.3f) {
                if (childCount == 1) {
                    transform.GetChild(0).localPosition = Vector3.Lerp(startPos, lastPos, 3.33f * time);
                }
                else if (childCount == 2) {
                    transform.GetChild(0).localPosition = Vector3.Lerp(new Vector3(0, 0, 0), endPos, 3.33f * time);
                    transform.GetChild(1).localPosition = Vector3.Lerp(startPos, lastPos, 3.33f * time);
                }
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            dranButtonGrid.ResetUi();
            #region
            time = 0;
            // Lerping from the current position with a growing factor closes most of the remaining
            // gap on each step, which gives an ease-out rather than a fixed path.
            while (time < 0.3f) {
                if (childCount == 1) {
                    transform.GetChild(0).localPosition = Vector3.Lerp(transform.GetChild(0).localPosition, lastPos1, 1.7f * time);
                }
                else if (childCount == 2) {
                    transform.GetChild(1).localPosition = Vector3.Lerp(transform.GetChild(1).localPosition, lastPos1, 1.7f * time);
                }
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            time = 0;
            while (time < 0.3f) {
                if (childCount == 1) {
                    transform.GetChild(0).localPosition = Vector3.Lerp(transform.GetChild(0).localPosition, new Vector3(0, 0, 0), 1.7f * time);
                }
                else if (childCount == 2) {
                    transform.GetChild(1).localPosition = Vector3.Lerp(transform.GetChild(1).localPosition, new Vector3(0, 0, 0), 1.7f * time);
                }
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            // Snaps exactly to 0, because the easing can stop short, and then removes the old
            // board.
            if (childCount == 1) {
                transform.GetChild(0).localPosition = new Vector3(0, 0, 0);
            }
            else if (childCount == 2) {
                transform.GetChild(1).localPosition = new Vector3(0, 0, 0);
                Destroy(transform.GetChild(0).gameObject);
            }
            #endregion
            // The first two levels tie tutorial steps to point ids 002 and 005; these ids must
            // exist in those levels or the dictionary lookup throws.
            if (nowLevelIndex == 0) {
                jiaocheng.Level1(pointTranDict["002"].position);
            }
            else if (nowLevelIndex == 1) {
                jiaocheng.Level2_01(pointTranDict["005"].position);
            }
            else {
                shopObj.SetActive(true);
            }
            uiMask.SetActive(false);
        }

        /// <summary>
        /// Recreates the ring buttons for the saved level without touching the board; unlike
        /// loadData, it does not apply the skin sprites.
        /// </summary>
        public void ResetUIButtons() {
            int childCount = uiParent.childCount;
            for (int i = 0; i < childCount; i++) {
                Destroy(uiParent.GetChild(i).gameObject);
            }
            foreach (var uiColor in data[PlayerPrefs.GetInt("levelIndex", 0)].colors) {
                var ringColors = uiColor.Split(',');
                bool haveNull = false;
                foreach (var item in ringColors) {
                    if (item == "999") {
                        haveNull = true;
                        break;
                    }
                }
                // A ring containing the wildcard "999" is rotated left until "999" comes first, so
                // 1,999,2 becomes 999,2,1; a ring without it keeps its order.
                if (haveNull) {
                    while (ringColors[0] != "999") {
                        string flg = ringColors[0];
                        for (int i = 0; i < ringColors.Length; i++) {
                            if (i == ringColors.Length - 1) {
                                ringColors[i] = flg;
                            }
                            else {
                                ringColors[i] = ringColors[i + 1];
                            }
                        }
                    }
                }
                // uiPrefab is indexed by ring size minus one, so a 3-colour ring uses uiPrefab[2].
                var ui = Instantiate(uiPrefab[ringColors.Length - 1], uiParent).GetComponent<UiDragController>();
                ui.setColor(ringColors);
                ui.controller = this;
            }
        }
        /// <summary>
        /// Builds the saved level under a new empty child at local z -35: background, points, link
        /// segments, neighbour lists sorted by angle, ring sectors for each point and the ring
        /// buttons. It only adds to the dictionaries, so they must be empty, as Awake and ResetData
        /// leave them; a repeated point id makes Add throw.
        /// </summary>
        public void loadData() {
            nowLevelIndex = PlayerPrefs.GetInt("levelIndex", 0);
            youmeng.GameStartOrEnd(nowLevelIndex.ToString(), 0);
            // Shows the 1-based level number, so index 0 shows 第1关.
            levelText.text = "第" + (nowLevelIndex + 1) + "关";
            LevelJson levelJson = data[PlayerPrefs.GetInt("levelIndex", 0)];
            int width = int.Parse(levelJson.xCount);
            int length = int.Parse(levelJson.yCount);
            // The invariant culture keeps decimal points parsing the same way regardless of the
            // device locale.
            float scaleSize = float.Parse(levelJson.scale, CultureInfo.InvariantCulture);
            int guanzi = PlayerPrefs.GetInt("guanzi", 0);
            foreach (var item in backGroundMask) {
                item.SetActive(false);
            }
            // guanzi values of 5 or more turn on backGroundMask[guanzi - 5]; lower values leave
            // every mask off.
            if (guanzi >= 5) {
                backGroundMask[guanzi - 5].SetActive(true);
            }
            Transform flgTran = new GameObject().GetComponent<Transform>();
            flgTran.parent = transform;
            flgTran.localPosition = new Vector3(0, 0, -35);
            var flgRender = Instantiate(backGroundPrefab, flgTran).GetComponent<SpriteRenderer>();
            flgRender.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
            // The tiled sprite is width by length cells and is scaled by 25/width and 30/length,
            // so the background always spans 25 by 30 units; for example, width 5 gives size 5 at
            // scale 5.
            flgRender.transform.localScale = new Vector3(25f / width, 30f / length, 1);
            flgRender.size = new Vector2(width, length);
            var points = levelJson.pointDatas;
            foreach (var item in points) {
                var posStrings = item.pos.Split(',');
                // pos holds x and z; every point sits at y 0.
                Vector3 pos = new Vector3(float.Parse(posStrings[0], CultureInfo.InvariantCulture), 0, float.Parse(posStrings[1], CultureInfo.InvariantCulture));
                var flg = Instantiate(pointPrefab, flgTran).GetComponent<Transform>();
                flg.localPosition = pos;
                flg.localScale = new Vector3(scaleSize, scaleSize, scaleSize);
                PointController pointCon = flg.GetComponent<PointController>();
                pointCon.controller = this;
                pointCon.pointId = item.id;
                pointCon.type = item.type;
                pointCon.colors = item.colors;
                pointCon.Initialization();
                // Dividing by scaleSize cancels the point's own scale, so the masks follow the
                // cell sizes 30/length and 25/width rather than the point size.
                pointCon.shuMask.localScale = new Vector3(3, 1, 30f / length / scaleSize);
                pointCon.hengMask.localScale = new Vector3(25f / width / scaleSize, 1, 3);
                pointTranDict.Add(pointCon.pointId, flg);
                pointControlDict.Add(pointCon.pointId, pointCon);
            }

            // Each link lists a chain of point ids; every consecutive pair gets a segment, and all
            // of those segments share the link key in lineDict.
            var lines = levelJson.connets;
            foreach (var item in lines) {
                // A repeated link key replaces the segment list stored under it.
                lineDict[item.ids] = new List<LineController>();
                var itemIds = item.ids.Split(',');
                for (int i = 0; i < itemIds.Length - 1; i++) {
                    var posFlg1 = pointTranDict[itemIds[i]].localPosition;
                    var posFlg2 = pointTranDict[itemIds[i + 1]].localPosition;
                    var lineFlg = Instantiate(linePrefab, flgTran).GetComponent<Transform>();
                    Vector3 lookPos = posFlg2 - posFlg1;

                    // Vector3.Angle gives 0 to 180 degrees. Both points lie at y 0, so their cross
                    // product has no x part, the dot is 0, and the sign depends only on lookPos.z:
                    // a z of 0 or more gives -angle, and anything else gives +angle. For a segment
                    // along +z, 90 becomes -90, and a Y rotation of -90 turns local +x onto +z.
                    float next = Vector3.Angle(lookPos, Vector3.right);
                    float p = Vector3.Dot(Vector3.right, Vector3.Cross(posFlg2, posFlg1)) < 0 ? -1 : 1;
                    if (lookPos.z >= 0) {
                        p = Vector3.Dot(Vector3.right, Vector3.Cross(posFlg2, posFlg1)) < 0 ? 1 : -1;
                    }
                    next *= p;
                    lineFlg.localPosition = posFlg1;
                    // The prefab is stretched along local x to the segment length; the child
                    // offsets below divide by that length, so their shift stays 0.19 or 0.132
                    // times 3 times scaleSize whatever the length.
                    lineFlg.localScale = new Vector3(Vector3.Distance(posFlg1, posFlg2), 1, 3 * scaleSize);
                    lineFlg.localRotation = Quaternion.Euler(0, next, 0);

                    lineFlg.GetChild(0).localPosition -= Vector3.right / Vector3.Distance(posFlg1, posFlg2) * 0.19f * scaleSize * 3;
                    lineFlg.GetChild(1).localPosition -= Vector3.right / Vector3.Distance(posFlg1, posFlg2) * 0.132f * scaleSize * 3;
                    lineFlg.GetChild(2).localPosition -= Vector3.right / Vector3.Distance(posFlg1, posFlg2) * 0.132f * scaleSize * 3;

                    SetpointToPointDict(itemIds[i], itemIds[i + 1]);
                    var lineFlgLineController = lineFlg.gameObject.GetComponent<LineController>();
                    lineFlgLineController.lineId = item.ids;
                    // Every segment records the chain's first and last ids rather than its own
                    // endpoints, so lineColor1 belongs to the chain's first point and lineColor2
                    // to its last.
                    lineFlgLineController.pointId1 = itemIds[0];
                    lineFlgLineController.pointId2 = itemIds[itemIds.Length - 1];
                    lineDict[item.ids].Add(lineFlgLineController);
                    // Stores the negated yaw of this segment under "a,b" in chain order.
                    lineAngle[itemIds[i] + "," + itemIds[i + 1]] = next * -1;
                }
            }

            // Orders each point's neighbours by Angle_360 from +x to the vector running from the
            // neighbour to the point, largest first. Sector i and ring colour i later refer to
            // neighbour i in this order, which is what ties ring colours to links.
            foreach (var item in pointToPointDict) {
                item.Value.Sort(
                       (x, y) => {
                           var x_Vec = pointTranDict[item.Key].localPosition - pointTranDict[x].localPosition;
                           var y_Vec = pointTranDict[item.Key].localPosition - pointTranDict[y].localPosition;
                           float x_next = Angle_360(Vector3.right, x_Vec);
                           return Angle_360(Vector3.right, y_Vec).CompareTo(x_next);
                       }
                   );
            }
            // Points of type "1" get no sectors; every other linked point gets one full circle for
            // a single neighbour, or one sector per neighbour.
            foreach (var item in pointToPointDict) {
                if (pointControlDict[item.Key].type != "1") {
                    meshDict[item.Key] = new List<CricularMesh>();
                    if (item.Value.Count == 1) {
                        var _circular = Instantiate(circularMesh, pointControlDict[item.Key].circular).GetComponent<CricularMesh>();
                        _circular.startAngleDegree = 0;
                        _circular.angleDegree = 360f;
                        _circular.CreateMesh();
                        _circular.activeChange(false);
                        meshDict[item.Key].Add(_circular);
                    }
                    else if (item.Value.Count >= 2) {
                        // Each sector is centred on its neighbour's direction and takes half of
                        // the gap to the previous neighbour plus half of the gap to the next one,
                        // so adjacent sectors split each gap evenly. With four neighbours 90
                        // degrees apart, every sector is 90 wide and starts 45 before its
                        // neighbour, measured as 360 minus the angle.
                        for (int i = 0; i < item.Value.Count; i++) {
                            var _circular = Instantiate(circularMesh, pointControlDict[item.Key].circular).GetComponent<CricularMesh>();
                            var vec1 = pointTranDict[item.Key].localPosition - pointTranDict[item.Value[i]].localPosition;
                            var vec2 = pointTranDict[item.Key].localPosition - pointTranDict[item.Value[i - 1 >= 0 ? i - 1 : item.Value.Count - 1]].localPosition;
                            var vec3 = pointTranDict[item.Key].localPosition - pointTranDict[item.Value[i + 1 <= item.Value.Count - 1 ? i + 1 : 0]].localPosition;
                            float next = Angle_360(Vector3.right, vec1);
                            float jiajiao = Angle_360(vec1, vec2);
                            float jiajiao1 = Angle_360(vec3, vec1);
                            _circular.startAngleDegree = 360 - next - jiajiao * 0.5f;
                            // A single +360 brings a negative start back into the 0 to 360 range.
                            if (_circular.startAngleDegree < 0) {
                                _circular.startAngleDegree += 360;
                            }
                            _circular.angleDegree = (jiajiao + jiajiao1) * 0.5f;
                            _circular.CreateMesh();
                            _circular.activeChange(false);
                            meshDict[item.Key].Add(_circular);
                        }
                    }
                }
            }
            #region 切换皮肤
            // huan selects the head sprite and the optional handle sprite for every ring button; a
            // null handle sprite leaves tietu off.
            int huanfu = PlayerPrefs.GetInt("huan", 0);
            foreach (var uiColor in levelJson.colors) {
                var ringColors = uiColor.Split(',');
                bool haveNull = false;
                foreach (var item in ringColors) {
                    if (item == "999") {
                        haveNull = true;
                        break;
                    }
                }
                // Same wildcard rotation as in ResetUIButtons, so "999" leads the ring.
                if (haveNull) {
                    while (ringColors[0] != "999") {
                        string flg = ringColors[0];
                        for (int i = 0; i < ringColors.Length; i++) {
                            if (i == ringColors.Length - 1) {
                                ringColors[i] = flg;
                            }
                            else {
                                ringColors[i] = ringColors[i + 1];
                            }
                        }
                    }
                }
                var ui = Instantiate(uiPrefab[ringColors.Length - 1], uiParent).GetComponent<UiDragController>();
                ui.setColor(ringColors);
                ui.controller = this;
                ui.dian.sprite = touRenders[huanfu];
                if (shoubingRenders[huanfu] != null) {
                    ui.tietu.gameObject.SetActive(true);
                    ui.tietu.sprite = shoubingRenders[huanfu];
                }
            }
            #endregion
            flgTran.localScale = Vector3.one;
        }
        /// <summary>
        /// Records the link in both directions; a pair listed twice is stored twice.
        /// </summary>
        private void SetpointToPointDict(string pointId1, string pointId2) {
            List<string> _flg = null;
            pointToPointDict.TryGetValue(pointId1, out _flg);
            if (_flg == null) {
                _flg = new List<string>();
            }
            _flg.Add(pointId2);
            pointToPointDict[pointId1] = _flg;

            _flg = null;
            pointToPointDict.TryGetValue(pointId2, out _flg);
            if (_flg == null) {
                _flg = new List<string>();
            }
            _flg.Add(pointId1);
            pointToPointDict[pointId2] = _flg;
        }
        /// <summary>
        /// Logs the angle, the cross product and an arcsine-based angle, then returns the cross
        /// product.
        /// </summary>
        private Vector3 GetCross(Vector3 a, Vector3 b) {
            Vector3 cross = Vector3.Cross(a, b);
            Debug.Log(Vector3.Angle(a, b));
            Debug.Log(cross);
            Debug.Log(Mathf.Asin(Vector3.Distance(Vector3.zero, Vector3.Cross(a.normalized, b.normalized))) * Mathf.Rad2Deg);
            return cross;
        }
        /// <summary>
        /// Angle from from_ to to_ in the 0 to 360 range, chosen by the sign of the cross product's
        /// y part: Angle_360(right, (0,0,-1)) is 90 and Angle_360(right, (0,0,1)) is 270. Parallel
        /// vectors give 0 and opposite vectors give 180.
        /// </summary>
        public float Angle_360(Vector3 from_, Vector3 to_) {
            if (Vector3.Cross(from_, to_).y >= 0) {
                return Vector3.Angle(from_, to_);
            }
            else {
                return 360 - Vector3.Angle(from_, to_);
            }
        }
        public void RestUiOnChange() {
            dranButtonGrid.ResetUi();
        }
        /// <summary>
        /// Places the dragged ring on the selected point. It returns at once unless a point is
        /// selected, that point is not type "2", and the ring size equals its sector count. A ring
        /// already on the point goes back to the tray when the dragged ring came from the tray, or
        /// moves to the dragged ring's former point when the dragged ring came from another point.
        /// Then ring colour i fills sector i and this point's end of the link to neighbour i.
        /// </summary>
        public void UIsetPointColor(UiDragController uiDrag) {
            dranButtonGrid.RestUiOnChange();
            if (pointcon == null ||
                pointcon.type == "2" ||
                uiDrag.colors.Length != meshDict[pointcon.pointId].Count) {
                return;
            }
            if (nowLevelIndex == 1) {
                jiaocheng.Level2_02();
            }
            if (pointcon.UiObj != null && uiDrag.pointCon == null) {
                pointcon.UiObj.GetComponent<UiDragController>().pointCon = null;
                pointcon.UiObj.SetActive(true);
                int thisInded = pointcon.UiObj.transform.parent.childCount;
                pointcon.UiObj.transform.SetSiblingIndex(thisInded - 1);
            }
            else if (pointcon.UiObj != null && uiDrag.pointCon != null) {
                UiDragController targetRing = pointcon.UiObj.GetComponent<UiDragController>();
                PointController conFlg = uiDrag.pointCon;
                // The displaced ring moves over only when it fits the other point's sector count.
                if (targetRing.colors.Length == meshDict[conFlg.pointId].Count) {
                    List<string> strings = new List<string>();
                    foreach (var item in lineDict) {
                        // Link keys are matched against point ids with string Contains.
                        if (item.Key.Contains(conFlg.pointId)) {
                            strings.Add(item.Key);
                        }
                    }
                    conFlg.UiObj = targetRing.gameObject;
                    conFlg.changeStatus(1);
                    targetRing.pointCon = conFlg;
                    targetRing.gameObject.SetActive(false);
                    for (int i = 0; i < meshDict[conFlg.pointId].Count; i++) {
                        meshDict[conFlg.pointId][i].activeChange(true);
                        meshDict[conFlg.pointId][i].setColor(targetRing.colors[i]);
                        // flgGuan is neighbour i in angle-sorted order; the first link key
                        // containing both ids gets this point's end recoloured on every segment,
                        // and is then re-checked.
                        string flgGuan = pointToPointDict[conFlg.pointId][i];
                        foreach (var lineId in strings) {
                            if (lineId.Contains(conFlg.pointId) && lineId.Contains(flgGuan)) {
                                foreach (var item in lineDict[lineId]) {
                                    if (item.pointId1 == conFlg.pointId) {
                                        item.lineColor1 = targetRing.colors[i];
                                    }
                                    else {
                                        item.lineColor2 = targetRing.colors[i];
                                    }
                                }
                                LineComplite(lineId);
                                break;
                            }
                        }
                        // Stops once meshDict is empty, as it is right after ResetData.
                        if (meshDict.Count == 0) {
                            break;
                        }
                    }
                }
            }
            // Main placement onto the selected point, using the same recolouring as the swap
            // above.
            if (uiDrag.colors.Length == meshDict[pointcon.pointId].Count) {
                List<string> strings = new List<string>();
                foreach (var item in lineDict) {
                    if (item.Key.Contains(pointcon.pointId)) {
                        strings.Add(item.Key);
                    }
                }
                pointcon.UiObj = uiDrag.gameObject;
                pointcon.changeStatus(1);
                uiDrag.pointCon = pointcon;
                uiDrag.gameObject.SetActive(false);
                for (int i = 0; i < meshDict[pointcon.pointId].Count; i++) {
                    meshDict[pointcon.pointId][i].activeChange(true);
                    meshDict[pointcon.pointId][i].setColor(uiDrag.colors[i]);
                    string flgGuan = pointToPointDict[pointcon.pointId][i];
                    foreach (var lineId in strings) {
                        if (lineId.Contains(pointcon.pointId) && lineId.Contains(flgGuan)) {
                            foreach (var item in lineDict[lineId]) {
                                if (item.pointId1 == pointcon.pointId) {
                                    item.lineColor1 = uiDrag.colors[i];
                                }
                                else {
                                    item.lineColor2 = uiDrag.colors[i];
                                }
                            }
                            LineComplite(lineId);
                            break;
                        }
                    }
                    if (meshDict.Count == 0) {
                        break;
                    }
                }
            }
            else if (uiDrag.pointCon != null) {
                List<string> strings = new List<string>();
                foreach (var item in lineDict) {
                    if (item.Key.Contains(uiDrag.pointCon.pointId)) {
                        strings.Add(item.Key);
                    }
                }
                uiDrag.pointCon.UiObj = uiDrag.gameObject;
                uiDrag.pointCon.changeStatus(1);
                uiDrag.gameObject.SetActive(false);
                for (int i = 0; i < meshDict[uiDrag.pointCon.pointId].Count; i++) {
                    meshDict[uiDrag.pointCon.pointId][i].activeChange(true);
                    meshDict[uiDrag.pointCon.pointId][i].setColor(uiDrag.colors[i]);
                    string flgGuan = pointToPointDict[uiDrag.pointCon.pointId][i];
                    foreach (var lineId in strings) {
                        if (lineId.Contains(uiDrag.pointCon.pointId) && lineId.Contains(flgGuan)) {
                            foreach (var item in lineDict[lineId]) {
                                if (item.pointId1 == uiDrag.pointCon.pointId) {
                                    item.lineColor1 = uiDrag.colors[i];
                                }
                                else {
                                    item.lineColor2 = uiDrag.colors[i];
                                }
                            }
                            LineComplite(lineId);
                            break;
                        }
                    }
                    if (meshDict.Count == 0) {
                        break;
                    }
                }
            }
            // If a hint is open, a correct ring on the hinted point closes it, while a wrong ring
            // or no ring plays the baidong animation.
            if (nowTipPointController != null && nowTipPointController.UiObj != null) {
                var colorsStr = string.Join(",", nowTipPointController.UiObj.GetComponent<UiDragController>().colors);
                if (nowTipPointController.colors == colorsStr) {
                    StartCoroutine(TipClose());
                    nowTipPointController = null;
                }
                else {
                    tipAnimator.Play("baidong");
                }
            }
            else if (nowTipPointController != null && nowTipPointController.UiObj == null) {
                tipAnimator.Play("baidong");
            }
            // Clearing the selection means the next drop needs a new selection.
            dranButtonGrid.RestUiOnChange();
            pointcon = null;
        }
        /// <summary>
        /// Plays Close and hides the frame 3.3 seconds later.
        /// </summary>
        IEnumerator TipClose() {
            tipAnimator.Play("Close");
            yield return new WaitForSeconds(3.3f);
            tipRect.gameObject.SetActive(false);
        }
        /// <summary>
        /// Rotates the ring left by one, so a,b,c becomes b,c,a, then reapplies it through
        /// UIsetPointColor; a single-colour ring is unchanged. The rotation stays even if
        /// UIsetPointColor returns early.
        /// </summary>
        public void ChangePointColor(UiDragController uiDrag) {
            if (uiDrag.colors.Length == 1) {
                return;
            }
            string flg = uiDrag.colors[0];
            for (int i = 0; i < uiDrag.colors.Length; i++) {
                if (i == uiDrag.colors.Length - 1) {
                    uiDrag.colors[i] = flg;
                }
                else {
                    uiDrag.colors[i] = uiDrag.colors[i + 1];
                }
            }
            UIsetPointColor(uiDrag);
        }

        /// <summary>
        /// Re-evaluates one link from its first segment. With both ends set and non-empty, equal
        /// colours or either end "999" lights every segment. Different values, including one end
        /// set and the other null, dim every segment, and two null ends change nothing. It then
        /// scans every segment, and a full match advances levelIndex.
        /// </summary>
        public void LineComplite(string lineId) {
            if ((lineDict[lineId][0].lineColor1 == lineDict[lineId][0].lineColor2 ||
                lineDict[lineId][0].lineColor1 == "999" ||
                lineDict[lineId][0].lineColor2 == "999") &&
                (lineDict[lineId][0].lineColor1 != null && lineDict[lineId][0].lineColor2 != null
                    && lineDict[lineId][0].lineColor1 != "" && lineDict[lineId][0].lineColor2 != "")) {
                foreach (var item in lineDict[lineId]) {
                    StartCoroutine(item.Lighting());
                }
            }
            else if (lineDict[lineId][0].lineColor1 != lineDict[lineId][0].lineColor2) {
                foreach (var item in lineDict[lineId]) {
                    StartCoroutine(item.NoLighting());
                }
            }
            bool allMatched = true;
            foreach (var item in lineDict) {
                foreach (var it in item.Value) {
                    if (it.lineColor1 == null || it.lineColor2 == null || it.lineColor1 == "" || it.lineColor2 == "") {
                        allMatched = false;
                        break;
                    }
                    if (it.lineColor1 != it.lineColor2 && it.lineColor1 != "999" && it.lineColor2 != "999") {
                        allMatched = false;
                        break;
                    }
                }
                if (!allMatched) {
                    break;
                }
            }

            // A placement checks every link it touches, so the win is counted only while the
            // complete panel is not yet showing.
            if (allMatched && !completeController.gameObject.activeSelf) {
                int _levelIndex = PlayerPrefs.GetInt("levelIndex", 0) + 1;
                youmeng.GameStartOrEnd((_levelIndex - 1).ToString(), 1);
                // With 30 levels, finishing index 29 gives 30, which is past the last index, so
                // play returns to level 0.
                if (_levelIndex > data.Count - 1) {
                    _levelIndex = 0;
                }
                PlayerPrefs.SetInt("levelIndex", _levelIndex);
                youmeng.GameComplete(_levelIndex.ToString());
                if (nowLevelIndex == 0 || nowLevelIndex == 1) {
                    jiaocheng.StopLevel();
                }
                completeController.LevelComplete();
                Debug.Log("cccccccccccccccccccccccccc");
            }
        }
        /// <summary>
        /// Only false does anything: it clears this point's end on every link whose key contains
        /// its id, re-checks each link, resets the point status to 0 and hides its sectors.
        /// </summary>
        public void ChangePointStatus(bool value, PointController conFlg) {
            if (!value) {
                List<string> strings = new List<string>();
                foreach (var item in lineDict) {
                    if (item.Key.Contains(conFlg.pointId)) {
                        strings.Add(item.Key);
                    }
                }
                foreach (var item in strings) {
                    foreach (var it in lineDict[item]) {
                        if (it.pointId1 == conFlg.pointId) {
                            it.lineColor1 = null;
                        }
                        else {
                            it.lineColor2 = null;
                        }
                    }
                    LineComplite(item);
                }
                conFlg.changeStatus(0);
                for (int i = 0; i < meshDict[conFlg.pointId].Count; i++) {
                    meshDict[conFlg.pointId][i].activeChange(false);
                }
            }
        }
        /// <summary>
        /// Marks the point status 1 and applies its own target colours to its sectors and links in
        /// the same way as a placement; when the colour count differs from the sector count,
        /// nothing is coloured. The selection is cleared either way.
        /// </summary>
        public void DefaultPointColor(PointController value) {
            value.changeStatus(1);
            string[] strings = value.colors.Split(',');
            List<string> strings1 = new List<string>();
            foreach (var item in lineDict) {
                if (item.Key.Contains(value.pointId)) {
                    strings1.Add(item.Key);
                }
            }
            if (strings.Length == meshDict[value.pointId].Count) {
                for (int i = 0; i < meshDict[value.pointId].Count; i++) {
                    meshDict[value.pointId][i].activeChange(true);
                    meshDict[value.pointId][i].setColor(strings[i]);
                    string flgGuan = pointToPointDict[value.pointId][i];
                    foreach (var lineId in strings1) {
                        if (lineId.Contains(value.pointId) && lineId.Contains(flgGuan)) {
                            foreach (var item in lineDict[lineId]) {
                                if (item.pointId1 == value.pointId) {
                                    item.lineColor1 = strings[i];
                                }
                                else {
                                    item.lineColor2 = strings[i];
                                }
                            }
                            LineComplite(lineId);
                            break;
                        }
                    }
                }
            }
            pointcon = null;
        }

        /// <summary>
        /// Point the open hint refers to; null when no hint is open or after the hinted point is
        /// solved.
        /// </summary>
        private PointController nowTipPointController;
        /// <summary>
        /// Turns on the highlight of movable points whose sector count equals count; LightClean
        /// turns every highlight off.
        /// </summary>
        public void CanMovePoint(int count) {
            foreach (var item in pointControlDict) {
                if (item.Value.type == "0") {
                    if (meshDict[item.Key].Count == count) {
                        item.Value.lightCircule.gameObject.SetActive(true);
                    }
                }
            }
        }

        public void LightClean() {
            foreach (var item in pointControlDict) {
                item.Value.lightCircule.gameObject.SetActive(false);
            }
        }
    }
}
