/*
 * Holds an episode's id, its path and its show's path.
 */
namespace FenleVia
{
    public class episode
    {
        public string id;
        public string path;
        public string show_path;
        public episode()
        {
        }
    }
}
