using System;
using System.IO;
using ElvaTor;
using Xunit;

// Several tests share the one DortaVik service, the UserSettings singleton and the Skype stand-in folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalmelia.Tests
{
    public class ElvaTorTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "zt_elvator_" + Guid.NewGuid().ToString("N"));

        public ElvaTorTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("secret pw")]
        public void SecretsSaveAndLoad(string password)
        {
            ZalmeliaSecrets secrets = new ZalmeliaSecrets(7, 32, 16);
            string file = Path.Combine(m_Dir, "key.xml");
            Assert.True(secrets.Save(file, password));
            ZalmeliaSecrets loaded = new ZalmeliaSecrets(file, password);
            Assert.Equal(secrets.Key, loaded.Key);
            Assert.Equal(secrets.InitialVector, loaded.InitialVector);
            Assert.Equal(0, secrets.CompareTo(loaded));
        }

        [Fact]
        public void SecretsWrongPasswordOrDamagedFileRejected()
        {
            ZalmeliaSecrets secrets = new ZalmeliaSecrets(3, 32, 16);
            string file = Path.Combine(m_Dir, "key.xml");
            secrets.Save(file, "right");
            Assert.Throws<ZalmeliaException>(() => new ZalmeliaSecrets(file, "wrong"));

            File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), "<IV>.*</IV>", ""));
            Assert.Throws<ZalmeliaException>(() => new ZalmeliaSecrets(file, "right"));
        }

        [Fact]
        public void SecretsDataRoundTrip()
        {
            ZalmeliaSecrets secrets = new ZalmeliaSecrets(11, 32, 16);
            ZalmeliaSecrets copy = new ZalmeliaSecrets(secrets.GetData());
            Assert.Equal(secrets.Key, copy.Key);
            byte[] data = secrets.GetData();
            data[data.Length / 2] ^= 0xFF;
            Assert.ThrowsAny<Exception>(() => new ZalmeliaSecrets(data));
        }

        [Fact]
        public void PathUtilsOnThisMachine()
        {
            string folder = Path.Combine(m_Dir, "Sub");
            Assert.Equal(folder + "/", PathUtils.ProcessPath(folder, false));
            Assert.Equal(folder + "/f.txt", PathUtils.ProcessPath(folder + "/f.txt", true, true, false));
            Assert.Throws<ArgumentException>(() => PathUtils.ProcessPath("relative/f.txt", true));
            Assert.Throws<PathUtils.UtilsInvalidFilename>(() => PathUtils.ProcessPath(folder + "/", true));
            Assert.Equal(m_Dir + "/", PathUtils.GetParentFolder(folder + "/f.txt"));
            Assert.Equal("Sub/", PathUtils.GetSubFolder(folder + "/f.txt"));
            Assert.Equal(folder, PathUtils.GetFolderName(folder + "/f.txt"));
            Assert.Equal("a_x.tar.gz", PathUtils.AddSuffix("a.tar.gz", "x"));
        }

        [Fact]
        public void ThreadRunsSuspendsAndStops()
        {
            CountingThread t = new CountingThread();
            t.Suspend(false);
            t.Start();
            System.Threading.Thread.Sleep(300);
            Assert.True(t.Suspended);
            Assert.Equal(0, t.Count);
            t.Resume(false);
            System.Threading.Thread.Sleep(200);
            Assert.True(t.Count > 0);
            t.Stop(false);
            Assert.True(t.Join(5000));
            Assert.True(t.RemoteAbortRequested && t.AbortRequested && !t.LocalAbortRequested);
            Assert.IsType<InvalidOperationException>(t.LastException);
        }

        private class CountingThread : ZalmeliaThread
        {
            public int Count;
            public CountingThread() : base(true, true, "Counting") { }
            public override void EntryPoint()
            {
                while (!AbortRequested)
                {
                    CheckSuspend();
                    Count++;
                    System.Threading.Thread.Sleep(10);
                }
                throw new InvalidOperationException("stopped");
            }
        }
    }
}
