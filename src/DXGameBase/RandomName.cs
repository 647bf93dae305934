/*
 * Builds an eight-character name from 62 digits and letters, seeding a chain of Random draws with
 * the sum of the current time's components.
 */
using System;

namespace DXGameBase
{
    internal class RandomName
    {
        private const string s_theAscii = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Gets a random name.
        /// </summary>
        public static string GetRandomName()
        {
            string retVal = "";

            DateTime theTime = DateTime.Now;
            // Times whose components add up to the same sum give the same name.
            int baseSeed = theTime.Year + theTime.Month + theTime.Day + theTime.Hour + theTime.Minute + theTime.Second + theTime.Millisecond;
            int currentSeed = baseSeed;
            for (int i = 0; i < 8; i++)
            {
                currentSeed += new Random(currentSeed).Next() + 2023003523;
                // Adding the constant can wrap past int.MaxValue, so a negative seed is flipped
                // before it is used as an index.
                if (currentSeed < 0)
                {
                    currentSeed = -currentSeed;
                }
                if (currentSeed == 0)
                {
                    currentSeed = 1;
                }
                // For example, a seed of 100 gives 100 % 62 = 38, which is the character 'C'.
                retVal = retVal + s_theAscii[currentSeed % s_theAscii.Length];
            }

            return retVal;
        }
    }
}
