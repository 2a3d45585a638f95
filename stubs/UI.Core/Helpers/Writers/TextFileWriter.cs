// Stand-in for UI.Core's text file writer: collects text and writes it to its file on Save.
using System.IO;
using System.Text;

namespace UI.Core.Helpers.Writers
{
    public class TextFileWriter
    {
        private readonly string _path;
        private readonly StringBuilder _text = new StringBuilder();

        public TextFileWriter(string path)
        {
            _path = path;
        }

        public void Write(string text) => _text.Append(text);

        public void Save() => File.WriteAllText(_path, _text.ToString());
    }
}
