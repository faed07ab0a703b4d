using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NumRand
{
    /// <summary>
    /// Seeded generator (xorshift64*) whose state is kept in a file, so the next run continues the
    /// sequence instead of repeating it.
    /// </summary>
    public class random
    {
        private string state_path;
        private ulong state;

        public random(string state_path)
        {
            this.state_path = state_path;
            if (File.Exists(state_path) && ulong.TryParse(File.ReadAllText(state_path).Trim(), out ulong stored) && stored != 0)
            {
                state = stored;
            }
            else
            {
                state = (ulong)DateTime.UtcNow.Ticks ^ 0x9E3779B97F4A7C15UL;
            }
        }

        public void save_state()
        {
            File.WriteAllText(state_path, state.ToString(CultureInfo.InvariantCulture));
        }

        private ulong next()
        {
            state ^= state >> 12;
            state ^= state << 25;
            state ^= state >> 27;
            return state * 0x2545F4914F6CDD1DUL;
        }

        /// <summary>
        /// count numbers from min to max inclusive, whole numbers when integers is set.
        /// </summary>
        public List<double> get_values(double min, double max, int count, bool integers = false)
        {
            List<double> values = new List<double>();
            for (int i = 0; i < count; i++)
            {
                ulong bits = next() >> 11;
                if (integers)
                {
                    double span = Math.Floor(max) - Math.Ceiling(min) + 1;
                    values.Add(span > 0 ? Math.Ceiling(min) + Math.Floor(bits / 9007199254740992.0 * span) : min);
                }
                else
                {
                    values.Add(min + bits / 9007199254740991.0 * (max - min));
                }
            }
            return values;
        }
    }
}
