namespace Valsara.Advantage
{
    /// <summary>
    /// Uniform random numbers in [0,1): ran1 of Numerical Recipes (first edition), three linear
    /// congruential generators whose results are shuffled through a table of 97 entries.
    /// </summary>
    public class RandomNumbers
    {
        private const int M1 = 259200;
        private const int IA1 = 7141;
        private const int IC1 = 54773;
        private const double RM1 = 1.0 / M1;
        private const int M2 = 134456;
        private const int IA2 = 8121;
        private const int IC2 = 28411;
        private const double RM2 = 1.0 / M2;
        private const int M3 = 243000;
        private const int IA3 = 4561;
        private const int IC3 = 51349;

        /// <summary>
        /// Starting at 1 means a first call without a seed still initializes, from idum 1.
        /// </summary>
        private int idum = 1;
        private bool initialized = false;
        private int ix1, ix2, ix3;
        /// <summary>
        /// Slot 0 is unused. j = 1 + 97·ix3/M3 is 1 to 97 because ix3 &lt; M3.
        /// </summary>
        private double[] r = new double[98];

        /// <summary>
        /// Returns the next number; a negative seed starts the sequence of that seed again.
        /// </summary>
        public double UniformRandomNumber(int seed)
        {
            idum = seed;
            return UniformRandomNumber();
        }

        /// <summary>
        /// Returns the next number of the sequence.
        /// </summary>
        public double UniformRandomNumber()
        {
            if (idum < 0 || !initialized)
            {
                initialized = true;
                // The products stay within int: at most 7141 × 259199 ≈ 1.85e9, 8121 × 134455 ≈
                // 1.09e9, and 4561 × 242999 ≈ 1.11e9.
                ix1 = (IC1 - idum) % M1;
                ix1 = (IA1 * ix1 + IC1) % M1;
                ix2 = ix1 % M2;
                ix1 = (IA1 * ix1 + IC1) % M1;
                ix3 = ix1 % M3;
                for (int i = 1; i <= 97; i++)
                {
                    ix1 = (IA1 * ix1 + IC1) % M1;
                    ix2 = (IA2 * ix2 + IC2) % M2;
                    // ix1 gives the coarse part and ix2 the fine part: (ix1 + ix2/M2)/M1 lies in
                    // [0, 1).
                    r[i] = (ix1 + ix2 * RM2) * RM1;
                }
                // Reset to positive so that later calls continue the sequence instead of seeding
                // again.
                idum = 1;
            }
            ix1 = (IA1 * ix1 + IC1) % M1;
            ix2 = (IA2 * ix2 + IC2) % M2;
            ix3 = (IA3 * ix3 + IC3) % M3;
            int j = 1 + (97 * ix3) / M3;
            double temp = r[j];
            r[j] = (ix1 + ix2 * RM2) * RM1;
            return temp;
        }
    }
}
