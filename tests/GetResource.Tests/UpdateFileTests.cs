/*
 * Runs whole packages through UpdateFile.Update, built from an entry of path, tab and time as in
 * the download list. The callback records every message and always agrees. Each rollback test ends
 * its package with a RunExe of a program that does not exist, so every unit before it has run and
 * must be undone. The checked messages include the error notice naming the package, which the
 * tests expect only when undoing itself fails.
 */
using System.Collections.Generic;
using System.IO;
using GetResource.Update;
using Microsoft.Win32;
using Xunit;

namespace GetResource.Tests
{
    /// <summary>
    /// A whole package through UpdateFile.Update, as the download thread applies it:
    /// rolled back when a unit fails, submitted when all succeed.
    /// </summary>
    public class UpdateFileTests
    {
        static string Dir { get { return Package.Dir; } }

        static List<string> Update(string PackageName)
        {
            List<string> shown = new List<string>();
            // UpdateFile gets the entry string and the folder. Update then gets the install path
            // in its backslash form.
            new UpdateFile(Dir + PackageName + "\t2026-01-01 10:00:00", Dir).Update(Package.InstallPath, Info => { shown.Add(Info); return true; });
            return shown;
        }

        [Fact]
        public void AFailingUnit_UndoesTheUnitsDoneBefore()
        {
            string key = "GetResource.Tests\\" + Path.GetFileName(Dir.TrimEnd('/'));
            Registry.LocalMachine.CreateSubKey("Software\\" + key).SetValue("r", "old");
            Directory.CreateDirectory(Dir + "roll");
            File.WriteAllText(Dir + "roll/keep.txt", "old");
            File.WriteAllText(Dir + "roll/gone.txt", "here");
            // Units run in this order, so the failing RunExe comes after changes to files, folders
            // and the registry.
            Package.Write("roll.pkg",
                new UpdateOneCreateDir(null, null, "roll"),
                new UpdateOneCopyFile(null, null, "roll\\", "keep.txt", Package.Zip("new")),
                new UpdateOneDeleteFile(null, null, "roll\\", "gone.txt"),
                new UpdateOneCreateDir(null, null, "rolldir"),
                new UpdateOneUpdateRegistor(null, null, key, "r", "new"),
                new UpdateOneRunExe(null, null, "missing.exe"));

            // No error notice appears, and every earlier change is reverted: keep.txt holds "old"
            // again, gone.txt is back, rolldir is gone and the registry value is "old".
            Assert.DoesNotContain("roll.pkg更新过程中出错", Update("roll.pkg"));
            Assert.Equal("old", File.ReadAllText(Dir + "roll/keep.txt"));
            Assert.Equal("here", File.ReadAllText(Dir + "roll/gone.txt"));
            Assert.False(Directory.Exists(Dir + "rolldir"));
            Assert.Equal("old", Registry.LocalMachine.OpenSubKey("Software\\" + key).GetValue("r"));
        }

        [Fact]
        public void AFileWhoseBackupCannotBeMade_FailsThePackage_AndStays()
        {
            // A file of the same name already in Backup makes the backup of held.txt fail, and
            // held.txt must keep its content.
            File.WriteAllText(Dir + "Backup/held.txt", "earlier");
            File.WriteAllText(Dir + "held.txt", "old");
            Package.Write("held.pkg", new UpdateOneCopyFile(null, null, "", "held.txt", Package.Zip("new")));

            Update("held.pkg");
            Assert.Equal("old", File.ReadAllText(Dir + "held.txt"));
        }

        [Fact]
        public void AProgressCallbackThatRefuses_FailsThePackage()
        {
            string pkg = Package.Write("refused.pkg", new UpdateOneCreateDir(null, null, "refused"));

            // A callback that returns false makes the whole update return false, even for a unit
            // that would succeed.
            Assert.False(UpdateFileBase.Update(Package.InstallPath, pkg, Info => false));
        }

        [Fact]
        public void ARollbackThatFails_IsShown()
        {
            Package.Write("rollfail.pkg",
                new UpdateOneCreateDir(null, null, "rollfail"),
                new UpdateOneCopyFile(null, null, "rollfail\\", "new.txt", Package.Zip("new")),
                new UpdateOneRunExe(null, null, "missing.exe"));

            // Undoing this package is expected to fail, so the error notice naming rollfail.pkg
            // must appear among the messages.
            Assert.Contains("rollfail.pkg更新过程中出错", Update("rollfail.pkg"));
        }

        [Fact]
        public void ASuccessfulPackage_IsSubmitted_RemovingBackupsAndThePackage()
        {
            File.WriteAllText(Dir + "sub.txt", "old");
            File.WriteAllText(Dir + "subdel.txt", "x");
            Package.Write("sub.pkg",
                new UpdateOneCopyFile(null, null, "", "sub.txt", Package.Zip("new")),
                new UpdateOneDeleteFile(null, null, "", "subdel.txt"));

            // After success, the updated file stays while the Backup copies and the package file
            // itself are removed.
            Update("sub.pkg");
            Assert.Equal("new", File.ReadAllText(Dir + "sub.txt"));
            Assert.False(File.Exists(Dir + "Backup/sub.txt"));
            Assert.False(File.Exists(Dir + "Backup/subdel.txt"));
            Assert.False(File.Exists(Dir + "sub.pkg"));
        }
    }
}
