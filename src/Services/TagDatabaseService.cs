/*
 * Opens the history database, TagHistory.db3 in the personal folder, on first access to Instance
 * and then reuses it.
 */
using System;
using System.IO;
using NdefTagEmulator.Data;

namespace NdefTagEmulator.Services
{
    public class TagDatabaseService
    {
        TagDatabase instance;

        public TagDatabase Instance => instance ?? (instance = new TagDatabase(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TagHistory.db3")));
    }
}
