/*
 * Gives a show title one of ten tags: each letter is mapped to a tag through a fixed table, and
 * the positions of those tags in the tags list are averaged.
 */
using System;
using System.Collections.Generic;

namespace FenleVia
{
    public class tag_generator
    {
        private Dictionary<string, string> character_color_map = new Dictionary<string, string>()
        {
            { "a", "tag_5" },
            { "b", "tag_0" },
            { "c", "tag_1" },
            { "d", "tag_6" },
            { "e", "tag_1" },
            { "f", "tag_0" },
            { "g", "tag_2" },
            { "h", "tag_0" },
            { "i", "tag_4" },
            { "j", "tag_3" },
            { "k", "tag_3" },
            { "l", "tag_5" },
            { "m", "tag_2" },
            { "n", "tag_2" },
            { "o", "tag_6" },
            { "p", "tag_2" },
            { "q", "tag_8" },
            { "r", "tag_9" },
            { "s", "tag_1" },
            { "t", "tag_9" },
            { "u", "tag_9" },
            { "v", "tag_5" },
            { "w", "tag_6" },
            { "x", "tag_8" },
            { "y", "tag_4" },
            { "z", "tag_6" }
        };

        List<string> tags = new List<string>() { "tag_0", "tag_1", "tag_2", "tag_3", "tag_4", "tag_5", "tag_6", "tag_7", "tag_8", "tag_9" };

        /// <summary>
        /// Characters outside the table, such as digits, spaces and accented letters, are ignored,
        /// and a title with no letter from a to z gets tag_0. No letter maps to tag_7, so that tag
        /// only comes about as an average.
        /// </summary>
        public string tag(string show_title)
        {
            List<char> characters = new List<char>(show_title.ToCharArray());

            int sum_of_tags = 0;
            int number_of_characters = 0;
            foreach (char character in characters)
            {
                string key = character.ToString().ToLower();
                if (character_color_map.ContainsKey(key))
                {
                    string character_tag = character_color_map[key];
                    sum_of_tags += tags.IndexOf(character_tag);
                    number_of_characters++;
                }
            }
            // The mean is rounded: sum 7 over 2 letters gives 3.5, which rounds to 4.
            int average_tag = number_of_characters > 0 ? Convert.ToInt32(Math.Round((double)sum_of_tags / number_of_characters)) : 0;
            // Math.Round rounds halves to even, so 2.5 gives 2; this range check keeps the index
            // inside tags.
            if(average_tag >= tags.Count || average_tag < 0)
            {
                average_tag = 0;
            }
            return tags[average_tag];
        }
    }

}
