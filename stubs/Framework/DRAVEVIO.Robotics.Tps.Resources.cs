// Stand-in for the pendant framework's resources: texts from Texts.txt (KEY=text a line) and image files,
// both in the program's folder.
namespace DRAVEVIO.Robotics.Tps.Resources
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;

    public class TpsResourceManager
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public TpsResourceManager()
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Texts.txt")))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    _texts[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }
        }

        public string GetString(string key)
        {
            string text;
            _texts.TryGetValue(key, out text);
            return text;
        }

        public Image GetImage(string name)
        {
            return Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
        }
    }
}
