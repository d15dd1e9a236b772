/*
 * Reads and writes the list of illustrations as JSON with Newtonsoft.Json, at one shared path
 * under Application.streamingAssetsPath. ReadJson and CreateFile use the same file, so a list
 * written by CreateFile is what the next ReadJson parses. Null fields are left out when writing
 * and read back as null.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace meldario
{
    public class IllustratedData
    {
        string FilePath => Path.Combine(Application.streamingAssetsPath, "IllustratedData.json");

        public List<IllustratedJson> ReadJson()
        {
            return JsonConvert.DeserializeObject<List<IllustratedJson>>(File.ReadAllText(FilePath));
        }

        public void CreateFile(List<IllustratedJson> data)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(data, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }
    }

    public class IllustratedJson
    {
        public string id;
        /// <summary>
        /// "x,y,z"
        /// </summary>
        public string pos;
        /// <summary>
        /// "x,y,z"
        /// </summary>
        public string scale;
        public List<PointData> pointDatas;
        public List<connetPoint> connets;
    }
}
