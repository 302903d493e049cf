/*
 * Loads the PVE level list from an XML text asset under a Resources folder. It deserialises a
 * LevelsPVEStatsCollection root, whose LevelsPVE array of LevelPVE items becomes LevelsPVEStats
 * objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

[XmlRoot("LevelsPVEStatsCollection")]
public class LevelsPVEStatsContainer
{
    [XmlArray("LevelsPVE")]
    [XmlArrayItem("LevelPVE")]
    public List<LevelsPVEStats> LevelsPVEStatsList = new List<LevelsPVEStats>();

    public static LevelsPVEStatsContainer Load(string path)
    {
        // Resources.Load returns null when no TextAsset exists at path, so the _xml.text read
        // below would then throw.
        TextAsset _xml = Resources.Load<TextAsset>(path);

        XmlSerializer serializer = new XmlSerializer(typeof(LevelsPVEStatsContainer));
        StringReader reader = new StringReader(_xml.text);
        LevelsPVEStatsContainer containerLevelsPVEStats = serializer.Deserialize(reader) as LevelsPVEStatsContainer;
        reader.Close();

        return containerLevelsPVEStats;
    }
}
