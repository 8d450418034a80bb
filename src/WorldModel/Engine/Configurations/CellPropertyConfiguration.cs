/*
 * Holds one cell property's settings and moves them to and from a CellProperty XML element. The
 * XElement constructor reads the same elements ToXml writes, so a saved element loads back.
 * ErrorMessage is never written, though, and a null Notes is written as an empty element and comes
 * back as an empty string.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;
using System.Xml.XPath;

namespace WorldModel.Engine.Configurations
{
    public class CellPropertyConfiguration
    {
        public string Name;
        public string InitialFormula;
        public string UpdateFormula;

        public float FromValue;
        public float ToValue;

        /// <summary>
        /// Colors are stored as their 32-bit ARGB integer, and FromArgb restores the value but not
        /// a known color name, so a reloaded Color.Red no longer equals Color.Red.
        /// </summary>
        public Color FromColor;
        public Color ToColor;

        public int UpdateEveryTurns;

        public string Notes;

        // transient!
        public string ErrorMessage;

        public CellPropertyConfiguration() { }
        /// <summary>
        /// Every element except Notes is required. A missing element throws a
        /// NullReferenceException, and a non-numeric value throws a FormatException. Numbers are
        /// parsed with the invariant culture, as ToXml writes them.
        /// </summary>
        public CellPropertyConfiguration(XElement x)
        {
            Name = x.XPathSelectElement("Name").Value;
            InitialFormula = x.XPathSelectElement("InitialFormula").Value;
            UpdateFormula = x.XPathSelectElement("UpdateFormula").Value;
            FromValue = Convert.ToSingle(x.XPathSelectElement("FromValue").Value, CultureInfo.InvariantCulture);
            ToValue = Convert.ToSingle(x.XPathSelectElement("ToValue").Value, CultureInfo.InvariantCulture);
            FromColor = Color.FromArgb(Convert.ToInt32(x.XPathSelectElement("FromColor").Value));
            ToColor = Color.FromArgb(Convert.ToInt32(x.XPathSelectElement("ToColor").Value));
            UpdateEveryTurns = Convert.ToInt32(x.XPathSelectElement("UpdateEveryTurns").Value);
            Notes = x.XPathSelectElement("Notes")?.Value;
        }

        /// <summary>
        /// XElement writes the floats culture-invariantly, matching the constructor's
        /// InvariantCulture parsing, so a saved element reads back under any locale.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("CellProperty",
                new XElement("Name", Name),
                new XElement("InitialFormula", InitialFormula),
                new XElement("UpdateFormula", UpdateFormula),
                new XElement("FromValue", FromValue),
                new XElement("ToValue", ToValue),
                new XElement("FromColor", FromColor.ToArgb()),
                new XElement("ToColor", ToColor.ToArgb()),
                new XElement("UpdateEveryTurns", UpdateEveryTurns),
                new XElement("Notes", Notes)
            );
        }
    }
}
