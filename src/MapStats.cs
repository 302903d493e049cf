/*
 * Defines the XML shape of a maps list and loads it from a Resources text asset with
 * XmlSerializer.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class MapStats
{
    [XmlAttribute("MapIndex")]
    public string CSIndex;
    [XmlElement("ItemIndex")]
    public int ItemIndex;
    [XmlElement("Price")]
    public int Price;
}//class

[XmlRoot("MapsCollection")]
public class MapStatsContainer
{
    /// <summary>
    /// Serialises as a Maps element holding Map items, each with a MapIndex attribute and ItemIndex
    /// and Price child elements.
    /// </summary>
    [XmlArray("Maps"), XmlArrayItem("Map")]
    public List<MapStats> MapStatsList = new List<MapStats>();

    public static MapStatsContainer Load(string path)
    {
        TextAsset _xml = Resources.Load<TextAsset>(path);

        XmlSerializer serializer = new XmlSerializer(typeof(MapStatsContainer));

        StringReader reader = new StringReader(_xml.text);

        // The as cast yields null only if the result is not a MapStatsContainer; malformed XML
        // throws instead.
        MapStatsContainer mapStatsContainer = serializer.Deserialize(reader) as MapStatsContainer;

        reader.Close();

        return mapStatsContainer;
    }//Load
}//class
