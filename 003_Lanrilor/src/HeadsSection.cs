/*
 * Configuration section whose one required property is the default collection of head elements
 * that PrintheadConfiguration fills and Carriage iterates.
 */
using System.Configuration;

namespace Lanrilor
{
    public class HeadsSection : ConfigurationSection
    {
        public HeadsSection()
        {
        }

        [ConfigurationProperty("Heads", IsDefaultCollection = true, IsRequired = true)]
        public HeadCollection Heads
        {
            get { return (HeadCollection)this["Heads"]; }
            set { this["Heads"] = value; }
        }
    }
}
