/*
 * Emulates an NFC tag. Start builds an NDEF message for the text and mode, prefixes its two-byte
 * length to form the NDEF file, logs the emulation to history and shows a blocking alert. When the
 * alert is dismissed the file is cleared, and the tag answers NotFound to everything.
 * ProcessCommandApdu keeps isApplicationSelected and selectedFile between calls: a reader must
 * select the NDEF application, then the CC or NDEF file, and only then read binary from that file.
 * SaveFile writes text to the personal folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NdefTagEmulator.Data;
using NdefTagEmulator.Interfaces;
using Xamarin.Forms;

namespace NdefTagEmulator.Services
{
    /// <summary>
    /// Emulates an NFC Forum Type 4 tag (mapping version 2.0) that holds one NDEF record
    /// </summary>
    public class NFCService : INFCService
    {
        static readonly byte[] NdefApplicationId = { 0xD2, 0x76, 0x00, 0x00, 0x85, 0x01, 0x01 };
        static readonly byte[] Ok = { 0x90, 0x00 };
        static readonly byte[] NotFound = { 0x6A, 0x82 };
        /// <summary>
        /// Advertised in the CC file as both the read and the write limit: 255 bytes per APDU.
        /// </summary>
        const byte MaxApduData = 0xFF;

        byte[] ndefFile;
        bool isApplicationSelected;
        byte[] selectedFile;

        public void Start(string text, string title, string cancel, int mode)
        {
            byte[] message = CreateNdefMessage(text, mode);
            // Big-endian length prefix: "hi" as text makes a 9-byte message, so the file is 00 09
            // followed by the message, 11 bytes in all.
            ndefFile = new byte[] { (byte)(message.Length >> 8), (byte)message.Length }.Concat(message).ToArray();
            // Resets the selection, so a reader must select the application again for each new
            // emulation.
            isApplicationSelected = false;
            selectedFile = null;

            // Every Start adds a history row before the alert is shown.
            DependencyService.Get<TagDatabaseService>().Instance.Save(new TagHistory { Value = text, Type = mode, Date = DateTime.Now });

            // The await completes only when the user dismisses the alert, so the tag stays
            // readable exactly while the dialog is up; the HideAds and ShowAds messages bracket
            // the same span.
            Device.BeginInvokeOnMainThread(async () =>
            {
                MessagingCenter.Send(Application.Current, "HideAds");
                await Application.Current.MainPage.DisplayAlert(title, text, cancel);
                // With the file cleared, ProcessCommandApdu answers NotFound to any later command.
                ndefFile = null;
                MessagingCenter.Send(Application.Current, "ShowAds");
            });
        }

        public Task<string> SaveFile(string content, string fileName)
        {
            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName);
                File.WriteAllText(path, content);
                return Task.FromResult(path);
            }
            catch
            {
                // On any failure the method returns an empty string rather than a faulted task.
                return Task.FromResult(string.Empty);
            }
        }

        /// <summary>
        /// An NDEF message of one record:
        /// 0 - TEXT (well-known type "T", UTF-8, language "en")
        /// 1 - URL (well-known type "U", no prefix)
        /// 2 - Android Application (external type "android.com:pkg")
        /// </summary>
        public static byte[] CreateNdefMessage(string text, int mode)
        {
            // Mode 0, and any mode other than 1 or 2, gives a TEXT record: TNF 1, type T, and
            // status byte 02 (UTF-8, two-byte language code) followed by "en".
            byte typeNameFormat = 0x01;
            string type = "T";
            byte[] prefix = { 0x02, (byte)'e', (byte)'n' };
            if (mode == 1)
            {
                type = "U";
                // URI identifier code 00 means no abbreviation, so the whole text forms the URI.
                prefix = new byte[] { 0x00 };
            }
            else if (mode == 2)
            {
                // TNF 4 marks an external type; the payload is the text alone, such as a package
                // name.
                typeNameFormat = 0x04;
                type = "android.com:pkg";
                prefix = new byte[0];
            }

            byte[] payload = prefix.Concat(Encoding.UTF8.GetBytes(text)).ToArray();
            // Payloads under 256 bytes fit the one-byte short-record length; from 256 on, the
            // length takes four big-endian bytes and the SR flag is dropped.
            bool isShortRecord = payload.Length < 256;
            // MB (80) and ME (40) are both set because the message holds this single record. For
            // "hi" as text, SR 10 plus TNF 1 gives D1, followed by type length 01 and payload
            // length 05.
            var record = new List<byte> { (byte)(0x80 | 0x40 | (isShortRecord ? 0x10 : 0) | typeNameFormat), (byte)type.Length };
            if (isShortRecord)
                record.Add((byte)payload.Length);
            else
                record.AddRange(new[] { (byte)(payload.Length >> 24), (byte)(payload.Length >> 16), (byte)(payload.Length >> 8), (byte)payload.Length });
            // The type name is written as ASCII; its length byte above comes from type.Length.
            record.AddRange(Encoding.ASCII.GetBytes(type));
            record.AddRange(payload);
            return record.ToArray();
        }

        /// <summary>
        /// Answers a reader's command APDU as the tag does; an Android host APDU service forwards the reader's commands here
        /// </summary>
        public byte[] ProcessCommandApdu(byte[] apdu)
        {
            // With no emulation running, or an APDU shorter than the four header bytes plus a
            // length byte, every command gets NotFound.
            if (ndefFile == null || apdu.Length < 5)
                return NotFound;

            if (apdu[1] == 0xA4) // SELECT
            {
                // Lc in the fifth byte gives the data length; Take stops early on a shorter APDU,
                // and the comparisons below then fail.
                byte[] data = apdu.Skip(5).Take(apdu[4]).ToArray();
                // P1 04 selects by name; a match also clears any earlier file selection.
                if (apdu[2] == 0x04 && data.SequenceEqual(NdefApplicationId))
                {
                    isApplicationSelected = true;
                    selectedFile = null;
                    return Ok;
                }
                // P1 00 selects a file by its two-byte ID and is accepted only after the
                // application is selected. E103 picks the capability container built below and
                // E104 picks the NDEF file.
                if (apdu[2] == 0x00 && isApplicationSelected && data.Length == 2 && data[0] == 0xE1 && (data[1] == 0x03 || data[1] == 0x04))
                {
                    // The CC is rebuilt from the current file: CC length 000F, mapping version 20,
                    // read and write limits of MaxApduData, then a file control TLV (tag 04,
                    // length 06). The TLV names file E104, gives ndefFile.Length as its maximum
                    // size (000B for "hi" as text) and sets access bytes 00 for read and FF for
                    // write.
                    selectedFile = data[1] == 0x03
                        ? new byte[] { 0x00, 0x0F, 0x20, 0x00, MaxApduData, 0x00, MaxApduData, 0x04, 0x06, 0xE1, 0x04, (byte)(ndefFile.Length >> 8), (byte)ndefFile.Length, 0x00, 0xFF }
                        : ndefFile;
                    return Ok;
                }
            }
            else if (apdu[1] == 0xB0 && selectedFile != null) // READ BINARY
            {
                // The offset comes big-endian from P1-P2 and Le from the fifth byte, where 0 means
                // 256. A read past the end returns fewer bytes, down to just 90 00; offset 0 with
                // Le 2 on the "hi" file returns 00 09 90 00.
                int offset = apdu[2] << 8 | apdu[3];
                int length = apdu[4] == 0 ? 256 : apdu[4];
                return selectedFile.Skip(offset).Take(length).Concat(Ok).ToArray();
            }
            // Any other instruction, a select of another file, or a read with nothing selected
            // gets NotFound.
            return NotFound;
        }
    }
}
