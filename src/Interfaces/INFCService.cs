/*
 * Platform service that emulates a tag from text and a mode, and saves text files.
 */
using System.Threading.Tasks;

namespace NdefTagEmulator.Interfaces
{
    public interface INFCService
    {
        void Start(string text, string title, string cancel, int mode);

        Task<string> SaveFile(string content, string fileName);
    }
}
