using System;
using System.Collections.Generic;
using System.IO;
using ElvaTor;
using LanleVik;
using LocalCtrl;
using Xunit;

namespace Zalmelia.Tests
{
    public class LocalCtrlTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "zt_lcf_" + Guid.NewGuid().ToString("N")) + "/";

        public LocalCtrlTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        // As LCFManager and BackupItemManager build it: a group for the drive ('/' here), a file set
        // LCF with a folder and a type list, and LCF 0 rules.
        private LcfGroup createGroup()
        {
            LcfGroup group = new LcfGroup(Path.DirectorySeparatorChar, "vol", "1234");
            LocalCtrlFile lcf = new LocalCtrlFile(1);
            lcf.IncludePath(m_Dir + "docs", true, true);
            lcf.ExcludePath(m_Dir + "docs/tmp", true, true);
            lcf.AddToIncludedWildcardList(m_Dir + "pics", new List<string> { "*.jpg" });
            group.AddLcf(lcf);
            group.AddToExcludedFileList(0, m_Dir + "docs/secret.txt");
            group.AddToIncludedVersionedFileList(0, m_Dir + "docs/old.txt", 3);
            return group;
        }

        [Fact]
        public void GroupRulesGiveFileFolderAndWildcardStates()
        {
            LcfGroup group = createGroup();

            Assert.True(group.IsFileIncluded(m_Dir + "docs/a.txt"));
            Assert.False(group.IsFileIncluded(m_Dir + "docs/secret.txt"));
            Assert.False(group.IsFileIncluded(m_Dir + "docs/tmp/b.txt"));
            Assert.True(group.IsFileIncluded(m_Dir + "pics/sub/x.JPG"));
            Assert.False(group.IsFileIncluded(m_Dir + "pics/y.png"));
            Assert.False(group.IsFileIncluded(m_Dir + "other/a.txt"));

            Assert.Equal(LocalCtrlFile.PathState.IncludedLowerLevelPathExclusions, group.GetPathState(m_Dir + "docs"));
            Assert.Equal(LocalCtrlFile.PathState.FullyExcluded, group.GetPathState(m_Dir + "docs/tmp/x"));
            Assert.True(group.IsPathIncluded(m_Dir + "pics"));
            Assert.False(group.IsPathIncluded(m_Dir));
            PathData data = group.GetPathData(m_Dir);
            Assert.True(data.HasIncludedSubfolders && !data.IsIncluded);
            Assert.Equal(new List<ushort> { 1 }, group.GetFileSetList(m_Dir + "pics/x.jpg"));
        }

        [Fact]
        public void GroupSavedAndLoadedIsEquivalent()
        {
            LcfGroup group = createGroup();
            string file = m_Dir + "backup.bdg";
            Assert.True(group.Save(file));

            LcfGroup loaded = new LcfGroup(file);
            loaded.SetDrive('C');
            Assert.Equal('C', loaded.Drive);
            loaded.SetDrive(Path.DirectorySeparatorChar);
            Assert.True(loaded.IsEquivalent(group, true));
            uint version;
            Assert.True(loaded.IsInIncludedVersionedFileList(m_Dir + "docs/old.txt", out version));
            Assert.Equal(3u, version);
            Assert.True(loaded.IsFileIncluded(m_Dir + "pics/x.jpg"));

            loaded.AddToExcludedWildcardList(1, m_Dir + "docs", new List<string> { "*.bak" });
            Assert.False(loaded.IsEquivalent(group, true));
            Assert.False(loaded.IsFileIncluded(m_Dir + "docs/a.bak"));
        }

        [Fact]
        public void XDeltaPatchRebuildsTheNewerFile()
        {
            byte[] older = new byte[100000];
            new Random(5).NextBytes(older);
            byte[] newer = (byte[])older.Clone();
            Array.Copy(new byte[] { 1, 2, 3, 4 }, 0, newer, 5000, 4);
            File.WriteAllBytes(m_Dir + "v1", older);
            File.WriteAllBytes(m_Dir + "v2", newer);

            XDelta xdelta = new XDelta("/usr/bin/xdelta3");
            xdelta.CompressLevel = IDiff.CompressionLevel.Level9;
            xdelta.Diff(m_Dir + "v1", m_Dir + "v2", m_Dir + "delta");
            Assert.True(new FileInfo(m_Dir + "delta").Length < 1000);
            xdelta.Patch(m_Dir + "v1", m_Dir + "rebuilt", m_Dir + "delta");
            Assert.Equal(newer, File.ReadAllBytes(m_Dir + "rebuilt"));
        }

        [Fact]
        public void XDeltaMissingInputIsReported()
        {
            File.WriteAllBytes(m_Dir + "delta", new byte[] { 1 });
            XDelta xdelta = new XDelta("/usr/bin/xdelta3");
            ZalmeliaException ex = Assert.Throws<ZalmeliaException>(
                () => xdelta.Patch(m_Dir + "missing", m_Dir + "out", m_Dir + "delta"));
            Assert.Contains("xdelta Patch failed", ex.Message);
            Assert.NotEqual(0, xdelta.LastExitCode);
        }
    }
}
