using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tangle.App.Preferences
{
    /// <summary>A JSON array kept in a text file; setting the array saves it.</summary>
    public class JsonStorage : IDisposable
    {
        private readonly CachedTextFile _file;
        private readonly ITangleLogger _logger;
        private JArray _array;

        public JsonStorage(CachedTextFile file, ITangleLogger logger)
        {
            _file = file;
            _logger = logger;
        }

        public JArray jsonArray
        {
            get => _array ??= Parse(_file.Text);
            set
            {
                _array = value;
                _file.Text = value.ToString(Formatting.Indented);
            }
        }

        public bool HasKey(string key) => JsonUtilities.GetObjectFromArray(jsonArray, key) != null;

        public void Delete()
        {
            _array = null;
            _file.Delete();
        }

        public void Dispose() => _file.Dispose();

        // A missing, empty or unreadable file starts an empty array.
        private JArray Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new JArray();
            try
            {
                return JArray.Parse(text);
            }
            catch (JsonReaderException e)
            {
                _logger.Error($"Unreadable JSON in {_file.Path}, starting afresh: {e.Message}");
                return new JArray();
            }
        }
    }

    /// <summary>
    /// A text file read once and then kept in memory. With writeThrough every change is written
    /// at once; otherwise changes are written on Dispose.
    /// </summary>
    public class CachedTextFile : IDisposable
    {
        private readonly TextFile _file;
        private readonly bool _writeThrough;
        private string _text;
        private bool _read;
        private bool _dirty;

        public CachedTextFile(TextFile file, bool writeThrough)
        {
            _file = file;
            _writeThrough = writeThrough;
        }

        public string Path => _file.Path;

        public string Text
        {
            get
            {
                if (!_read) _text = _file.Read();
                _read = true;
                return _text;
            }
            set
            {
                _text = value;
                _read = true;
                _dirty = !_writeThrough;
                if (_writeThrough) _file.Write(value);
            }
        }

        public void Delete()
        {
            _text = null;
            _dirty = false;
            _file.Delete();
        }

        public void Dispose()
        {
            if (_dirty) _file.Write(_text);
            _dirty = false;
        }
    }

    /// <summary>A text file in a directory, created with its directory on first write.</summary>
    public class TextFile
    {
        public string Path { get; }

        public TextFile(string directory, string fileName)
        {
            Path = System.IO.Path.Combine(directory, fileName);
        }

        /// <summary>The file's text, or null when there is no file.</summary>
        public string Read() => File.Exists(Path) ? File.ReadAllText(Path) : null;

        public void Write(string text)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllText(Path, text);
        }

        public void Delete()
        {
            if (File.Exists(Path)) File.Delete(Path);
        }
    }
}
