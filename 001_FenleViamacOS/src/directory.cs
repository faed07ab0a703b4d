using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using os_interface;

[assembly: Xamarin.Forms.Dependency(typeof(FenleVia.macOS.directory))]
namespace FenleVia.macOS
{
	public class directory : directory_interface
	{
		// The URL given by the panel is only saved for as long as the process
		// is running. By bookmarking it, it is saved on the machine and can
		// be accesssed later by a bookmark lookup.
		public String open_folder_path_value;
		NSUrl url;
		NSData data;
		public directory()
		{
			
		}
		public string open_folder_path(){
			if (open_folder_path_value != null)
			{
				string parsed = open_folder_path_value;
				if (parsed != "" && parsed.IndexOf("file://") != -1)
				{
					parsed = parsed.Split("file://", StringSplitOptions.None)[1];
				}
				// Cleared after reading so each panel result is handed out once; null means no
				// answer yet, and an empty string means cancelled.
				open_folder_path_value = null;
				return parsed;
			}
			else
				return open_folder_path_value;
		}
        // A panel that opens a directory as opposed to a single file. Saves directory
        // chosen by the user to the member variable; this value is later queried by
        // the open folder bridge function in order to pass the value along to the
        // UI code.
        public string open_folder(string path = null)
        {
            NSOpenPanel open_panel = new NSOpenPanel();
            open_panel.AllowsMultipleSelection = false;
            open_panel.CanChooseDirectories = true;
            open_panel.CanChooseFiles = false;
            if (path != null)
            {
                open_panel.DirectoryUrl = new NSUrl(path);
            }
            // The panel is non-modal, so the choice arrives later in this callback and the method
            // returns immediately.
            open_panel.Begin((result) => {
                // A result of 1 means the user confirmed a choice.
                if (result == 1)
                {
                    bookmark_folder(open_panel.Url);
                    NSString temp = new NSString(open_panel.Url.AbsoluteString);
                    // The absolute URL is percent-encoded, so a space arrives as "%20" and is
                    // decoded here.
                    temp = temp.CreateStringByRemovingPercentEncoding();
                    open_folder_path_value = temp.ToString();

                }
                else
                {
                    open_folder_path_value = "";
                }
            });
            return "";
        }
		public void bookmark_folder(NSUrl url){
			List<string> l = new List<string>();
			NSError e = new NSError();
			NSUrl relative = new NSUrl("file:///");
			NSData data = url.CreateBookmarkData(NSUrlBookmarkCreationOptions.WithSecurityScope, l.ToArray(), relative, out e);
			// Access is started immediately so the folder can be used in this session without
			// resolving the bookmark.
			url.StartAccessingSecurityScopedResource();
			this.url = url;
			this.data = data;
		}
		public void store(string path){
			// Writes two files side by side, "<path>_url" and "<path>_data", which load reads back
			// under the same names.
			NSKeyedArchiver.ArchiveRootObjectToFile(url, path + "_url");
			NSKeyedArchiver.ArchiveRootObjectToFile(data, path + "_data");
		}
		public void load(string path){
			NSUrl u = NSKeyedUnarchiver.UnarchiveFile (path + "_url") as NSUrl;
			NSData d = NSKeyedUnarchiver.UnarchiveFile (path + "_data") as NSData;
			// The bookmark is resolved relative to the stored URL and kept, with access started, as
			// bookmark_folder keeps a new one.
			url = new NSUrl(d, NSUrlBookmarkResolutionOptions.WithSecurityScope, u, out bool temp, out NSError err);
			url.StartAccessingSecurityScopedResource();
			data = d;
		}
		public string app_group_container(){
			var fm = NSFileManager.DefaultManager;
			string groupId = "group.noob.player";
			var groupUrl = fm.GetContainerUrl(groupId);
			bool tempbool = true;
			// Creates the shared container folder on first use so callers can write into it.
			if (!fm.FileExists(groupUrl.Path, ref tempbool))
			{
				var err = new NSError();
				fm.CreateDirectory(groupUrl, true, null, out err);
			}
			return new NSString (groupUrl.AbsoluteString).CreateStringByRemovingPercentEncoding ().ToString ();
		}
		
	}
}
