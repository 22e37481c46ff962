// Stand-in for the file-dialog plug-in (namespace SFB): each dialog prints itself and reads the
// answer as one line from standard input: a path, several separated by ';' where multiselect is on,
// or an empty line for Cancel. Relative paths resolve against the dialog's folder.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            var filters = string.IsNullOrEmpty(extension) ? new ExtensionFilter[0] : new[] { new ExtensionFilter("", extension) };
            return OpenFilePanel(title, directory, filters, multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            // The filters are only printed, so a typed path is accepted whatever its extension,
            // unlike a native dialog, whose filter limits the files it offers.
            string filters = string.Join("; ", extensions.Select(f => (f.Name + " " + string.Join(",", f.Extensions)).Trim()));
            Console.WriteLine($"open dialog: {title} | folder: {directory} | filters: {filters}" + (multiselect ? " | several allowed (a;b)" : ""));
            string answer = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(answer))
            {
                return new string[0];
            }
            var paths = multiselect ? answer.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : new[] { answer };
            return paths.Select(p => Resolve(directory, p)).ToArray();
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            Console.WriteLine($"save dialog: {title} | folder: {directory} | name: {defaultName}.{extension.TrimStart('.')}");
            string answer = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(answer))
            {
                return "";
            }
            if (!Path.HasExtension(answer) && !string.IsNullOrEmpty(extension))
            {
                answer += "." + extension.TrimStart('.');
            }
            return Resolve(directory, answer);
        }

        static string Resolve(string directory, string path) => Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(directory) ? "." : directory, path));
    }
}
