/*
 * Holds one level's PVE settings as integers mapped for XmlSerializer. Lindex is read from an
 * attribute, and every other field is read from a child element of the same name.
 */
using System.Xml.Serialization;
using UnityEngine;

public class LevelsPVEStats
{
    [XmlAttribute("Lindex")]
    public int Lindex;

    [XmlElement("ItemIndex")]
    public int ItemIndex;

    [XmlElement("MaxGameTime")]
    public int MaxGameTime;

    [XmlElement("StartEnemyCount")]
    public int StartEnemyCount;

    [XmlElement("StartEnemyPower")]
    public int StartEnemyPower;

    [XmlElement("StartWaveScore")]
    public int StartWaveScore;

    [XmlElement("StartEnemyTier")]
    public int StartEnemyTier;

    [XmlElement("MaxWaveNum")]
    public int MaxWaveNum;

    [XmlElement("BossWaveEvery")]
    public int BossWaveEvery;
    
}
