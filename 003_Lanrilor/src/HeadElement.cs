/*
 * Holds one printhead's settings as a configuration element, where each property reads and writes
 * a named attribute through the base class indexer. PrintheadConfiguration fills instances one
 * property at a time, and Carriage turns each into a RicohPrinthead.
 */
using System.Configuration;

namespace Lanrilor
{
    public class HeadElement : ConfigurationElement
    {
        /// <summary>
        /// Used by PrintheadConfiguration, which then assigns every property itself.
        /// </summary>
        public HeadElement()
        {
        }

        /// <summary>
        /// Sets every property in one call, going through the same indexer as the individual
        /// setters.
        /// </summary>
        public HeadElement(string id, string color, int headAddress, double datumX, double datumY, double datumXReverse, double datumYReverse, double saberAngle, int canAddress)
        {
            this.ID = id;
            this.Color = color;
            this.HeadAddress = headAddress;
            this.HeadDatumX = datumX;
            this.HeadDatumY = datumY;
            this.HeadDatumXReverse = datumXReverse;
            this.HeadDatumYReverse = datumYReverse;
            this.SaberAngle = saberAngle;
            this.CANAddress = canAddress;
        }

        /// <summary>
        /// The id is the element key. It is required, as are color, headAddress, saberAngle and
        /// CANAddress. Only the four datum values have a default, which is 0.
        /// </summary>
        [ConfigurationProperty("id", IsKey = true, IsRequired = true)]
        public string ID
        {
            get { return (string)this["id"]; }
            set { this["id"] = value; }
        }

        [ConfigurationProperty("color", IsRequired = true)]
        public string Color
        {
            get { return (string)this["color"]; }
            set { this["color"] = value; }
        }

        [ConfigurationProperty("headAddress", IsRequired = true)]
        public int HeadAddress
        {
            get { return (int)this["headAddress"]; }
            set { this["headAddress"] = value; }
        }

        [ConfigurationProperty("headDatumX", DefaultValue = 0d)]
        public double HeadDatumX
        {
            get { return (double)this["headDatumX"]; }
            set { this["headDatumX"] = value; }
        }

        [ConfigurationProperty("headDatumY", DefaultValue = 0d)]
        public double HeadDatumY
        {
            get { return (double)this["headDatumY"]; }
            set { this["headDatumY"] = value; }
        }

        [ConfigurationProperty("headDatumXReverse", DefaultValue = 0d)]
        public double HeadDatumXReverse
        {
            get { return (double)this["headDatumXReverse"]; }
            set { this["headDatumXReverse"] = value; }
        }

        [ConfigurationProperty("headDatumYReverse", DefaultValue = 0d)]
        public double HeadDatumYReverse
        {
            get { return (double)this["headDatumYReverse"]; }
            set { this["headDatumYReverse"] = value; }
        }

        [ConfigurationProperty("saberAngle", IsRequired = true)]
        public double SaberAngle
        {
            get { return (double)this["saberAngle"]; }
            set { this["saberAngle"] = value; }
        }

        [ConfigurationProperty("CANAddress", IsRequired = true)]
        public int CANAddress
        {
            get { return (int)this["CANAddress"]; }
            set { this["CANAddress"] = value; }
        }
    }
}
