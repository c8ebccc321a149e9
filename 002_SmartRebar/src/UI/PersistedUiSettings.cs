/*
 * UI settings laid out for XmlSerializer. They cover the opening thresholds, four layer slots each
 * with an enabled flag and face and direction tags, chosen Revit types stored by display name,
 * numeric options and the list of diameter-to-bar-type mappings. XmlSerializer builds the object
 * with its default constructor, so a value missing from the file keeps the initializer default
 * shown here.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartRebar.UI
{
    [Serializable]
    public sealed class PersistedUiSettings
    {
        public int OpeningsIgnoreThresholdMm { get; set; } = 300;

        public bool As1Enabled { get; set; }
        public string As1FaceTag { get; set; }
        public string As1DirectionTag { get; set; }

        public bool As2Enabled { get; set; }
        public string As2FaceTag { get; set; }
        public string As2DirectionTag { get; set; }

        public bool As3Enabled { get; set; }
        public string As3FaceTag { get; set; }
        public string As3DirectionTag { get; set; }

        public bool As4Enabled { get; set; }
        public string As4FaceTag { get; set; }
        public string As4DirectionTag { get; set; }

        /// <summary>
        /// Stored as display names rather than element ids, so they are matched by text when they
        /// are restored.
        /// </summary>
        public string SelectedAreaTypeDisplayName { get; set; }
        public string SelectedPathTypeDisplayName { get; set; }
        public string SelectedHookTypeDisplayName { get; set; }

        public string SelectedAreaTagTypeDisplayName { get; set; }
        public string SelectedSpanSymbolTypeDisplayName { get; set; }
        public string SelectedPathTagTypeDisplayName { get; set; }
        public string SelectedPathSpanSymbolTypeDisplayName { get; set; }
        public string SelectedDimensionTypeDisplayName { get; set; }

        public int PathOpeningsUseThresholdMm { get; set; } = 450;
        public int PathAreaCutoffPercent { get; set; } = 10;
        public double PathCutAreaThresholdSqM { get; set; } = 0.2;
        public int AreaTagRightOffsetMm { get; set; } = 900;

        public bool DetailedLogEnabled { get; set; } = true;

        /// <summary>
        /// Each entry is written as a Mapping element, with its two values as XML attributes.
        /// </summary>
        [XmlArrayItem("Mapping")]
        public List<PersistedDiameterMapping> DiameterMappings { get; set; } = new List<PersistedDiameterMapping>();
    }

    [Serializable]
    public sealed class PersistedDiameterMapping
    {
        [XmlAttribute]
        public int DiameterMm { get; set; }

        [XmlAttribute]
        public string BarTypeDisplayName { get; set; }
    }
}
