using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace meldario
{
    public class LevelData
    {
        public List<LevelJson> ReadJson()
        {
            return JsonConvert.DeserializeObject<List<LevelJson>>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "LevelData.json")));
        }
    }

    public class LevelJson
    {
        public string xCount;
        public string yCount;
        public string scale;
        public List<PointData> pointDatas;
        /// <summary>
        /// ids "a,b", or "a,b,c" for a link bent through b.
        /// </summary>
        public List<connetPoint> connets;
        /// <summary>
        /// The bar's rings, "c1,c2,...".
        /// </summary>
        public List<string> colors;
    }

    /// <summary>
    /// A point of a level (id, pos "x,z", type, colors) or of an illustration (id, pos "x,y", scale).
    /// </summary>
    public class PointData
    {
        public string id;
        public string pos;
        public string type;
        public string colors;
        public string scale;
    }

    /// <summary>
    /// A link of a level (ids) or a line of an illustration (id1, id2).
    /// </summary>
    public class connetPoint
    {
        public string ids;
        public string id1;
        public string id2;
    }
}
