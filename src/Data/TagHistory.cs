/*
 * One stored emulation: its text, time and mode number (NFCService.Start saves the mode as Type).
 */
using System;
using SQLite;

namespace NdefTagEmulator.Data
{
    public class TagHistory
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Value { get; set; }
        public DateTime Date { get; set; }
        public int Type { get; set; }
    }
}
