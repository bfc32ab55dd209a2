using System;
using System.IO;
using System.Text;
using GetResource.Update;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GetResource.Tests
{
    /// <summary>
    /// Builds update packages in the layout that UpdateOneBase.ReadFile and the units' ReadFromFile read,
    /// and applies them as UpdateFile.Update does.
    /// </summary>
    static class Package
    {
        /// <summary>The install folder, as a path of this machine, ending in '/'.</summary>
        public static readonly string Dir;
        /// <summary>The install folder as the program hands it on, ending in '\'.</summary>
        public static readonly string InstallPath;

        // UpdateFileBase.InstallPath is static and set by the first call in a process:
        // that call is made here, before any test's, so every package goes to Dir.
        static Package()
        {
            Dir = Path.Combine(Path.GetTempPath(), "GetResource.Tests." + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(Dir);
            InstallPath = Dir.TrimEnd('/') + "\\";
            UpdateFileBase.Update(InstallPath, Dir + "none", Info => true);
        }

        /// <summary>Writes a package of the given units: each one an UpdateOneBase that writes itself, or a hand-written layout.</summary>
        public static string Write(string Name, params object[] Units)
        {
            string file = Dir + Name;
            using (BinaryWriter bw = new BinaryWriter(File.Create(file), Encoding.Unicode))
            {
                bw.Write(Units.Length);
                foreach (object unit in Units)
                {
                    if (unit is UpdateOneBase)
                        ((UpdateOneBase)unit).WriteToFile(bw);
                    else
                        ((Action<BinaryWriter>)unit)(bw);
                }
            }
            return file;
        }

        /// <summary>The zip data of a file holding the text, made by ZipUnzipFile.ZipFile.</summary>
        public static byte[] Zip(string Text)
        {
            string plain = Dir + Guid.NewGuid().ToString("N"), zipped = plain + ".zip";
            File.WriteAllText(plain, Text);
            Assert.Equal(0, ZipUnzipFile.ZipFile(plain, zipped));
            byte[] data = File.ReadAllBytes(zipped);
            File.Delete(plain);
            File.Delete(zipped);
            return data;
        }

        /// <summary>A unit whose ReadFromFile reads a file name and zip data (Modify, UpdateDB).</summary>
        public static Action<BinaryWriter> Zipped(byte Type, string FileName, string Text)
        {
            byte[] data = Zip(Text);
            return bw => { bw.Write(Type); bw.Write(FileName); bw.Write(data.Length); bw.Write(data); };
        }

        /// <summary>Applies the package through UpdateFileBase.Update.</summary>
        public static bool Apply(string File)
        {
            return UpdateFileBase.Update(InstallPath, File, Info => true);
        }
    }
}
