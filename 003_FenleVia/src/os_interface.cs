using FenleVia;

namespace os_interface
{
    /// <summary>
    /// Folder panel, bookmarks and the app group container, given by the platform head.
    /// </summary>
    public interface directory_interface
    {
        string open_folder_path();
        string open_folder(string path = null);
        void store(string path);
        void load(string path);
        string app_group_container();
    }

    /// <summary>
    /// Key and mouse events, given by the platform head.
    /// </summary>
    public interface events_interface
    {
        void set_events(MainPage page);
    }
}
