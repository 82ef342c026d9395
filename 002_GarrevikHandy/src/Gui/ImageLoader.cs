/*
 * Loads images embedded in the assembly under the "packages.src.rc." prefix, or fetches them from
 * thesaurus topics for names starting with "resources:". When GuiBuilder.IS_HI_RES is set, the
 * "_hires" variant of the name is requested.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Garrevik.Handy.Thesaurus;

namespace Garrevik.Handy.Gui {
	public class ImageLoader {
		public ImageLoader() {
		}
		
		public static Stream LoadIcon(String name) {
			String path = "packages.src.rc.";
				
			// Returns null when no resource has that name.
			return Assembly.GetExecutingAssembly().GetManifestResourceStream(path + name);
		}
		
		public static Bitmap LoadBitmap(String name) {
			// if name is a thesaurus reference
			if(name.StartsWith("resources:")) {
				if(GuiBuilder.IS_HI_RES) {
					// The suffix goes on the item key: "resources:icons:save" becomes topic
					// "resources:icons", item "save_hires".
					name = name + "_hires";
				}
				
				ThesaurusManager tm = ThesaurusManager.getInstance();
				Topic topic = 
					tm.getTopic(name.Substring(0, name.LastIndexOf(":")));
				return (Bitmap)topic.getItem(name.Substring(name.LastIndexOf(":") + 1));
			}

			if(GuiBuilder.IS_HI_RES) {
				// For example "open.png" becomes "open_hires.png".
				name = name.Replace(".png", "_hires.png");
			}
				
			String path = "packages.src.rc.";
				
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path + name);
				
			// A missing resource gives null instead of an exception.
			return stream == null ? null : new Bitmap(stream);
		}
	}
}
