/*
 * Keeps a process-wide table of display strings keyed by name, loaded as a JSON object from a
 * cached text file under the user's local application data folder or, failing that, from a
 * resource embedded in the assembly. Until LoadResourceStringsFromTxt has run, get returns every
 * name unchanged. SaveResourceStringsToTxt writes the cache file that the next load reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace fenveVan
{
    public class strings
    {
        static string LocalFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        static string FileName = "ResourceStrings.txt";
        static string ResourceFolder = "ResourceStrings";
        public static Dictionary<string, string> resourceStrings;
        /// <summary>
        /// Keys are lowercased before comparing but name is not, so only an all-lowercase name can
        /// match; for example, key "Save" is found by "save" but not by "Save". An unmatched name
        /// is returned as given.
        /// </summary>
        public static string get(string name)
        {
            if (resourceStrings != null)
            {
                var ret = resourceStrings.Where(x => x.Key.ToLower() == name).FirstOrDefault();
                // A miss yields a default pair whose Value is null, which is how it is told apart
                // from a match.
                if (ret.Value != null)
                {
                    return ret.Value;
                }
            }
            return name;
        }
        public static void LoadResourceStringsFromTxt()
        {
            var filePath = Path.Combine(LocalFolder, ResourceFolder + "/" + FileName);
            if (File.Exists(filePath))
            {
                var content = File.ReadAllText(filePath);
                // An empty cache file falls back to the embedded copy, just as a missing one does.
                if (!string.IsNullOrEmpty(content))
                {
                    resourceStrings = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                }
                else
                {
                    ReadFromAssembly();
                }
            }
            else
            {
                ReadFromAssembly();
            }
        }
        static void ReadFromAssembly()
        {
            var assembly = typeof(WebApiServices).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream("fenveVan.json.txt");
            if (stream != null)
            {
                var names = assembly.GetManifestResourceNames();
                string content;
                using (var reader = new StreamReader(stream)) content = reader.ReadToEnd();
                resourceStrings = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
            }
            else resourceStrings = new Dictionary<string, string>();
        }
        public static void SaveResourceStringsToTxt(string json)
        {
            var filePath = Path.Combine(LocalFolder, ResourceFolder + "/" + FileName);
            if (File.Exists(filePath))
            {
                File.WriteAllText(filePath, json);
            }
            else
            {
                // Creating the folder first lets the first save succeed. The text is stored
                // unchecked and is only parsed at the next load.
                var fileinfo = new FileInfo(filePath);
                fileinfo.Directory.Create();
                File.WriteAllText(fileinfo.FullName, json);
            }
        }
    }
}
