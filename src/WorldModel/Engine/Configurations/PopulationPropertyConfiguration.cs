/*
 * Holds one population property's settings and converts them to and from a PopulationProperty XML
 * element. The constructor reads every element ToXml writes, so values round-trip, with three
 * exceptions: ErrorMessage is never written, a null Notes or formula reloads as an empty string,
 * and colors reload without their known color names.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;
using System.Xml.XPath;

namespace WorldModel.Engine.Configurations
{
    public class PopulationPropertyConfiguration
    {
        public string Name;
        public string UpdateFormula;
        public string MergeFormula;

        public float InitialValue;

        public float FromValue;
        public float ToValue;

        public Color FromColor;
        public Color ToColor;

        /// <summary>
        /// The default population properties built in SimulationConfiguration set neither this nor
        /// InitialValue, so both stay 0.
        /// </summary>
        public int ComputeOrder;

        public string Notes;

        // transient!
        public string ErrorMessage;

        public PopulationPropertyConfiguration() { }
        /// <summary>
        /// Every element except Notes is required. A missing element throws a
        /// NullReferenceException, and a bad number throws a FormatException. Numbers are parsed
        /// with the invariant culture, as ToXml writes them.
        /// </summary>
        public PopulationPropertyConfiguration(XElement x)
        {
            Name = x.XPathSelectElement("Name").Value;
            UpdateFormula = x.XPathSelectElement("UpdateFormula").Value;
            MergeFormula = x.XPathSelectElement("MergeFormula").Value;
            InitialValue = Convert.ToSingle(x.XPathSelectElement("InitialValue").Value, CultureInfo.InvariantCulture);
            FromValue = Convert.ToSingle(x.XPathSelectElement("FromValue").Value, CultureInfo.InvariantCulture);
            ToValue = Convert.ToSingle(x.XPathSelectElement("ToValue").Value, CultureInfo.InvariantCulture);
            // A negative integer is normal here, because any color with alpha of 128 or more has
            // the top bit set in its ARGB value.
            FromColor = Color.FromArgb(Convert.ToInt32(x.XPathSelectElement("FromColor").Value));
            ToColor = Color.FromArgb(Convert.ToInt32(x.XPathSelectElement("ToColor").Value));
            ComputeOrder = Convert.ToInt32(x.XPathSelectElement("ComputeOrder").Value);
            Notes = x.XPathSelectElement("Notes")?.Value;
        }

        /// <summary>
        /// Numbers go out through XElement in invariant form, which the constructor's
        /// InvariantCulture parsing expects, and colors go out as ToArgb integers with alpha
        /// included.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("PopulationProperty",
                new XElement("Name", Name),
                new XElement("UpdateFormula", UpdateFormula),
                new XElement("MergeFormula", MergeFormula),
                new XElement("InitialValue", InitialValue),
                new XElement("FromValue", FromValue),
                new XElement("ToValue", ToValue),
                new XElement("FromColor", FromColor.ToArgb()),
                new XElement("ToColor", ToColor.ToArgb()),
                new XElement("ComputeOrder", ComputeOrder),
                new XElement("Notes", Notes)
            );
        }
    }
}
