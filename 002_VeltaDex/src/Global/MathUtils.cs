namespace VeltaDex.Global
{
    public static class MathUtils
    {
        public static double InchesToCentimeters(double inches)
        {
            return inches * 2.54;
        }

        public static double InchesToMillimeters(double inches)
        {
            return inches * 25.4;
        }

        public static double CentimetersToInches(double centimeters)
        {
            return centimeters / 2.54;
        }

        public static double MillimetersToInches(double millimeters)
        {
            return millimeters / 25.4;
        }

        /// <summary>
        /// The value 0..15 of an ASCII hex digit, e.g. (byte)'b' gives 11.
        /// </summary>
        public static byte AsciiToHex(byte ascii)
        {
            return System.Convert.ToByte(((char)ascii).ToString(), 16);
        }

        /// <summary>
        /// The exponent e with 2^e = n, e.g. 8 gives 3; negative when n is not a power of two.
        /// </summary>
        public static int TwoPowered(int n)
        {
            for (int e = 0; e < 31; e++)
            {
                if (1 << e == n)
                {
                    return e;
                }
            }
            return -1;
        }
    }
}
