/*
 * Typed accessors over the Xamarin.Forms Application.Current.Properties dictionary, which holds
 * every setting in memory under a string key. Getters return a default when a key is absent (empty
 * string, false, RunCount 1, EmulationMode 0) and otherwise cast the stored object directly, so a
 * key holding a value of another type throws on read. Tags are kept as a pipe-separated id list in
 * Tags plus one group of per-field keys per tag. Nothing reaches disk until SaveSettings calls
 * SavePropertiesAsync.
 */
using System.Collections.Generic;
using System.Linq;
using NdefTagEmulator.Models;
using Xamarin.Forms;

namespace NdefTagEmulator.Services
{
    public class Settings
    {
		/// <summary>
		/// Pipe-separated list of tag ids with a separator after each id, e.g. "a|b|" for tags a
		/// and b.
		/// </summary>
		public string Tags
        {
            get
            {
                if (Application.Current.Properties.ContainsKey("Tags"))
                {
                    return (string)Application.Current.Properties["Tags"];
                }
                else
                {
                    return string.Empty;
                }
            }
            set { Application.Current.Properties["Tags"] = value; }
        }

        public bool AutoEmulation
        {
            get
            {
                return Application.Current.Properties.ContainsKey("AutoEmulation") && (bool)Application.Current.Properties["AutoEmulation"];
            }
            set { Application.Current.Properties["AutoEmulation"] = value; }
        }

        public bool IsAdFree
        {
            get
            {
                return Application.Current.Properties.ContainsKey("IsAdFree") && (bool)Application.Current.Properties["IsAdFree"];
            }
            set { Application.Current.Properties["IsAdFree"] = value; }
        }

        public bool IsExportEnabled
        {
            get
            {                            
                return Application.Current.Properties.ContainsKey("IsExportEnabled") && (bool)Application.Current.Properties["IsExportEnabled"];
            }
            set { Application.Current.Properties["IsExportEnabled"] = value; }
        }

        public bool IsHistoryEnabled
        {
            get
            {
                return Application.Current.Properties.ContainsKey("IsHistoryEnabled") && (bool)Application.Current.Properties["IsHistoryEnabled"];
            }
            set { Application.Current.Properties["IsHistoryEnabled"] = value; }
        }

        public bool IsRated
        {
            get
            {
                return Application.Current.Properties.ContainsKey("IsRated") && (bool)Application.Current.Properties["IsRated"];
            }
            set { Application.Current.Properties["IsRated"] = value; }
        }

        public int RunCount
        {
            get
            {
                if (Application.Current.Properties.ContainsKey("RunCount"))
                {
                    return (int)Application.Current.Properties["RunCount"];
                }
                else
                {
                    return 1;
                }
            }
            set { Application.Current.Properties["RunCount"] = value; }
        }

        public int EmulationMode
        {
            get
            {
                if (Application.Current.Properties.ContainsKey("EmulationMode"))
                {
                    return (int)Application.Current.Properties["EmulationMode"];
                }
                else
                {
                    return 0;
                }
            }
            set { Application.Current.Properties["EmulationMode"] = value; }
        }

        /// <summary>
        /// Generic string getter used for the per-tag keys; a missing key reads as an empty string.
        /// </summary>
        public string GetSetting(string setting)
        {
            if (Application.Current.Properties.ContainsKey(setting))
            {
                return (string)Application.Current.Properties[setting];
            }
            else
            {
                return string.Empty;
            }
        }

        public void SaveSetting(string setting, string value)
        {
            Application.Current.Properties[setting] = value;
        }

        public bool GetBoolSetting(string setting)
        {
            return Application.Current.Properties.ContainsKey(setting) && (bool)Application.Current.Properties[setting];
        }

        public void SaveBoolSetting(string setting, bool value)
        {
            Application.Current.Properties[setting] = value;
        }

		/// <summary>
		/// Rebuilds tags from the id list: RemoveEmptyEntries drops the empty piece after the
		/// trailing pipe, so "a|b|" gives ids a and b, and each id's name, data and default flag
		/// are read from keys such as "TagNamea". Any exception, such as a failed cast, ends the
		/// loop silently and returns the tags read so far.
		/// </summary>
		public List<TagModel> GetTags()
        {
			var list = new List<TagModel>();
			try
			{
                var tagCodes = Tags.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var code in tagCodes)
                {
                    var model = new TagModel();
                    model.Id = GetSetting("TagId" + code);
                    model.Name = GetSetting("TagName" + code);
                    model.Data = GetSetting("TagData" + code);
					model.IsDefault = GetBoolSetting("TagDefault" + code);
                    list.Add(model);
                }
            }
			catch {}
			return list;
        }

        public void SaveTags(List<TagModel> tags)
        {
            Tags = string.Empty;
            // Removes every key beginning with "Tag", which includes the Tags list itself and the
            // keys of tags no longer present; Tags then reads as empty through its missing-key
            // default, so the appends below start fresh. ToList copies the keys first because
            // removing while enumerating Keys would throw.
            foreach (var key in Application.Current.Properties.Keys.Where(k => k.StartsWith("Tag")).ToList())
            {
                Application.Current.Properties.Remove(key);
            }
            // Each tag's fields are written under its id; two tags with the same id share keys, so
            // the later values win while the id appears twice in Tags.
            foreach (var tag in tags)
            {
                Tags += tag.Id + "|";
                SaveSetting("TagId" + tag.Id, tag.Id);
                SaveSetting("TagName" + tag.Id, tag.Name);
                SaveSetting("TagData" + tag.Id, tag.Data);
                SaveBoolSetting("TagDefault" + tag.Id, tag.IsDefault);
            }
        }

        /// <summary>
        /// Persists the in-memory properties; a failed save is swallowed, so callers get no signal
        /// and the values remain only in memory.
        /// </summary>
        public async System.Threading.Tasks.Task SaveSettings()
        {
            try
            {
                await Application.Current.SavePropertiesAsync();
            }
            catch
            {
                //ignored
            }
        }

	}
}
