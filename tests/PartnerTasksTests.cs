using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BackupTasks;
using ElvaTor;
using IComm;
using LocalCtrl;
using SkypeComm;
using SKYPE4COMLib;
using ZalvoRix;
using Xunit;

namespace Zalmelia.Tests
{
    /// <summary>
    /// The user's Remote* tasks (Alice) and the partner's Peer* tasks (Bob) over one TxRxProxy
    /// conversation on the Skype stand-in, each built as 002's TaskRemote*/TaskPeer* wrappers build it.
    /// </summary>
    public class PartnerTasksTests : IDisposable
    {
        private const int Timeout = 10000;
        private const string XDelta = "/usr/bin/xdelta3";
        // Each side's PartnerId, and the channel numbers GetChannel gives both ends ("alice" sorts first).
        private const int AliceId = 1, BobId = 2;
        private const int BackupCh = 200, RestoreCh = 201, IndexCh = 202, CheckDeletedCh = 203, PurgeCh = 204;
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "zt_partner_" + Guid.NewGuid().ToString("N"));
        private readonly string m_Src, m_Sub, m_Lcf, m_Bix, m_Files, m_PeerBix, m_PeerFiles, m_RemoteBix, m_RemoteFiles;
        private readonly ZalmeliaSecrets m_Secrets = ZalmeliaSecrets.Default();
        private SkypeConnection m_Alice, m_Bob;
        private TxRxProxy m_AliceProxy, m_BobProxy;
        private ushort m_Session = 40;

        public PartnerTasksTests()
        {
            m_Src = Path.Combine(m_Dir, "src");
            m_Sub = Path.Combine(m_Src, "sub");
            m_Lcf = Path.Combine(m_Dir, "backup.bdg");
            m_Bix = Path.Combine(m_Dir, "local", "index.bix");
            m_Files = Path.Combine(m_Dir, "local", "files");
            m_PeerBix = Path.Combine(m_Dir, "partner", "index.bix");
            m_PeerFiles = Path.Combine(m_Dir, "partner", "files");
            m_RemoteBix = Path.Combine(m_Dir, "remote", "index.bix");
            m_RemoteFiles = Path.Combine(m_Dir, "remote", "files");
            foreach (string d in new string[] { m_Sub, m_Files, m_PeerFiles, m_RemoteFiles })
                Directory.CreateDirectory(d);

            m_Alice = connect("handle alice Alice\ncontact bob Bob\n");
            m_Bob = connect("handle bob Bob\ncontact alice Alice\n");
            m_Bob.ConnectionRequestCallback = delegate (ICommPeer peer)
            {
                m_BobProxy = createProxy(peer);
                return true;
            };
            ICommPeer alicePeer = m_Alice.AddPeerConnection("bob");
            Assert.Equal(ICommPeer.PeerConnectionStatus.Connected, alicePeer.PeerConnectSync("bob", Timeout, 100, false));
            m_AliceProxy = createProxy(alicePeer);

            File.WriteAllText(Path.Combine(m_Src, "a.txt"), text("alpha", 300));
            File.WriteAllText(Path.Combine(m_Sub, "b.txt"), text("bravo", 2000));
            File.WriteAllText(Path.Combine(m_Sub, "c.txt"), text("charlie", 50));
            LcfGroup group = new LcfGroup(Path.DirectorySeparatorChar, "vol", "1234");
            group.IncludePath(m_Src, true, true);
            group.Save(m_Lcf);
            localBackup();
        }

        public void Dispose()
        {
            foreach (TxRxProxy p in new TxRxProxy[] { m_AliceProxy, m_BobProxy })
                if (p != null) p.Close();
            m_Alice.Dispose();
            m_Bob.Dispose();
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_PROFILE", null);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_DIR", null);
            Directory.Delete(m_Dir, true);
        }

        private SkypeConnection connect(string profile)
        {
            string file = Path.Combine(m_Dir, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, profile);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_DIR", m_Dir);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_PROFILE", file);
            SkypeConnection connection = new SkypeConnection(10000, new SkypeClass());
            Assert.True(connection.LoadCommsSystem(Timeout, 100));
            Assert.Equal(ILocalConnection.LocalConnectionStatus.Connected, connection.ConnectSync(Timeout, 100, true, false, false));
            return connection;
        }

        // As PeerCommManager.CreateAndConnectProxy: every task channel, and the partner's version as its exchange sets it.
        private static TxRxProxy createProxy(ICommPeer peer)
        {
            TxRxProxy proxy = new TxRxProxy();
            Assert.True(proxy.Initialise(peer, null, Timeout, 2000, 3));
            for (int ch = BackupCh; ch <= PurgeCh; ch++)
                Assert.Equal(ICommChannel.ChannelConnectState.Connected, proxy.CreateChannelSync(Timeout, ch));
            peer.PeerMajorVersion = 2;
            return proxy;
        }

        private static string text(string word, int lines)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lines; i++)
                sb.Append(word).Append(' ').Append(i * 7919 % 1000).Append('\n');
            return sb.ToString();
        }

        private void localBackup()
        {
            BkupTask task = new BkupTask(false, true, true, false, m_Lcf, null, m_Bix, m_Files, m_Secrets, false,
                (p, src, bkup, e, size) => BkupTask.FileStartResult.Success, null, null, XDelta);
            task.Start();
            Assert.True(task.Join(Timeout * 3));
            Assert.Null(task.LastException);
        }

        // Both ends of one conversation; each must end by itself, without error.
        private static void converse(ZalmeliaThread user, ZalmeliaThread partner)
        {
            partner.Start();
            user.Start();
            Assert.True(user.Join(Timeout * 3), user.Name + " did not end");
            Assert.True(partner.Join(Timeout * 3), partner.Name + " did not end");
            Assert.True(user.LastException == null && partner.LastException == null, user.LastException + " / " + partner.LastException + (partner.LastException == null ? "" : partner.LastException.StackTrace));
        }

        private RemoteBkupTask remoteBackupTask(ushort session)
        {
            return new RemoteBkupTask(false, true, true, m_Lcf, null, m_Bix, m_Files, m_Secrets, null, null, null, XDelta,
                m_AliceProxy, BackupCh, BobId, session, false, false, null, null, true);
        }

        private PeerBkupTask peerBackupTask(ushort session, PeerBkupTask.FileBkupDelegate fileDelegate)
        {
            return new PeerBkupTask(true, true, m_PeerBix, m_PeerFiles, m_Secrets, fileDelegate, null,
                m_BobProxy, BackupCh, AliceId, Timeout, session);
        }

        private void remoteBackup()
        {
            ushort session = m_Session++;
            converse(remoteBackupTask(session), peerBackupTask(session, (p, src, bk, e, size) => PeerMsg.MsgResult.Completed));
        }

        private void getIndex()
        {
            ushort session = m_Session++;
            converse(new GetBkupIndexTask(true, true, m_RemoteBix, m_RemoteFiles, m_Secrets, null, null,
                    m_AliceProxy, IndexCh, BobId, session),
                new SendIndexTask(true, true, m_PeerBix, m_PeerFiles, m_Secrets, null, null, null,
                    m_BobProxy, IndexCh, AliceId, 0, session));
        }

        // The partner's records of a file, found under the encrypted names it stores.
        private List<FileRecord> partnerVersions(string folder, string filename)
        {
            FileRecord plain = new FileRecord(filename, folder + Path.DirectorySeparatorChar, m_Secrets).CloneEncrypted(m_Secrets);
            BackupIndex index = BackupIndex.OpenBackupIndexObject(m_PeerBix, m_PeerFiles, false, null);
            try
            {
                List<FileRecord> versions = index.GetFileBackupVersions(plain.SrcFilePath, plain.SrcFilename, -1);
                foreach (FileRecord r in versions)
                    Assert.NotEqual(0u, r.BkupAttributes & FileRecord.BkupAttributeStringsEncrypted);
                return versions;
            }
            finally
            {
                BackupIndex.ReleaseBackupIndexObject(index);
            }
        }

        private string partnerFile(FileRecord record)
        {
            return BackupIndex.GetBackupFilename(m_PeerFiles, record);
        }

        [Fact]
        public void FolderGoesToPartnerEncryptedAndChangedFileAsNewVersion()
        {
            remoteBackup();

            List<FileRecord> b = partnerVersions(m_Sub, "b.txt");
            Assert.Single(b);
            byte[] stored = File.ReadAllBytes(partnerFile(b[0]));
            Assert.DoesNotContain("bravo", Encoding.ASCII.GetString(stored));
            Assert.Single(partnerVersions(m_Src, "a.txt"));
            Assert.Single(partnerVersions(m_Sub, "c.txt"));

            File.WriteAllText(Path.Combine(m_Sub, "b.txt"), text("bravo", 1000) + "changed\n" + text("bravo", 1000));
            File.SetLastWriteTimeUtc(Path.Combine(m_Sub, "b.txt"), DateTime.UtcNow.AddMinutes(1));
            localBackup();
            remoteBackup();

            b = partnerVersions(m_Sub, "b.txt");
            Assert.Equal(2, b.Count);
            Assert.Equal(2u, b[1].Version);
            Assert.True(File.Exists(partnerFile(b[1])));
            Assert.Single(partnerVersions(m_Src, "a.txt"));
        }

        [Fact]
        public void PartnersIndexIsFetchedAndChosenFileRestoredByteForByte()
        {
            remoteBackup();
            getIndex();

            BackupIndex remote = BackupIndex.OpenBackupIndexObject(m_RemoteBix, m_RemoteFiles, false, null);
            FileRecord fetched;
            Assert.True(remote.GetFileData(m_Sub + Path.DirectorySeparatorChar, "b.txt", 0, out fetched));
            BackupIndex.ReleaseBackupIndexObject(remote);
            Assert.Equal(1u, fetched.Version);

            byte[] original = File.ReadAllBytes(Path.Combine(m_Sub, "b.txt"));
            File.Delete(Path.Combine(m_Sub, "b.txt"));
            string restoreLcf = Path.Combine(m_Dir, "restore.bdg"), deletedLcf = Path.Combine(m_Dir, "deleted.bdg");
            LcfGroup restore = new LcfGroup(Path.DirectorySeparatorChar, "vol", "1234");
            restore.AddToIncludedFileList(Path.Combine(m_Sub, "b.txt"));
            restore.Save(restoreLcf);
            new LcfGroup(Path.DirectorySeparatorChar, "vol", "1234").Save(deletedLcf);
            List<string> failed = new List<string>();
            ushort session = m_Session++;

            converse(new RestoreTask(immediateStart: false, performAudit: false, useLcf: true, enableDelta: true,
                    restoreLCFPath: restoreLcf, deleteLCFPath: deletedLcf,
                    backupLocationIndexPath: m_RemoteBix, backupLocationFilesPath: m_RemoteFiles, zalmeliaSecrets: m_Secrets,
                    remote: true, overwrite: false, restoreDateUtcTicks: 0,
                    fileDelegate: (p, fr, bk, dest, v, e) => { if (p == RestoreTask.FileProgress.Failed) failed.Add(dest + ": " + e); },
                    folderDelegate: null, progressDelegate: null,
                    redirector: new Redirector(Path.DirectorySeparatorChar), xdeltaPath: XDelta,
                    proxy: m_AliceProxy, channel: RestoreCh, partner: BobId, commsTimeout: Timeout, sessionId: session,
                    restoreMSD: false, restoreSD: null, phaseDelegate: null, restoreMSDcurrpos: true),
                new PeerRestoreTask(true, true, m_PeerBix, m_PeerFiles, m_Secrets, null, null,
                    m_BobProxy, RestoreCh, AliceId, Timeout, session));

            Assert.Empty(failed);
            Assert.Equal(original, File.ReadAllBytes(Path.Combine(m_Sub, "b.txt")));
        }

        [Fact]
        public void DeletedFileIsMarkedOnPartnerAndPurgedThere()
        {
            remoteBackup();
            File.Delete(Path.Combine(m_Sub, "c.txt"));
            CheckDeletedTask check = new CheckDeletedTask(true, true, m_Bix, m_Files, m_Secrets, new Redirector(Path.DirectorySeparatorChar), null);
            check.Start();
            Assert.True(check.Join(Timeout));
            Assert.Null(check.LastException);
            ushort session = m_Session++;

            converse(new RemoteCheckDeletedTask(true, true, m_Bix, m_Files, m_Secrets, null, null, null,
                    m_AliceProxy, CheckDeletedCh, BobId, 0, session),
                new PeerCheckDeletedTask(true, true, m_PeerBix, m_PeerFiles, m_Secrets, null, null,
                    m_BobProxy, CheckDeletedCh, AliceId, Timeout, session));

            FileRecord c = partnerVersions(m_Sub, "c.txt")[0];
            Assert.True(c.IsDeleted);
            Assert.False(partnerVersions(m_Sub, "b.txt")[0].IsDeleted);
            string cFile = partnerFile(c);
            Assert.True(File.Exists(cFile));

            getIndex();
            string purgeLcf = Path.Combine(m_Dir, "purge.bdg");
            LcfGroup purge = new LcfGroup(Path.DirectorySeparatorChar, "vol", "1234");
            purge.IncludePath(m_Src, true, true);
            purge.Save(purgeLcf);
            session = m_Session++;

            converse(new RemoteDeleteTask(true, true, false, m_RemoteBix, m_RemoteFiles, m_Bix, m_Files, purgeLcf, false,
                    new PurgeParams(true, false, 0, true, 0), m_Secrets, null, null, null,
                    m_AliceProxy, PurgeCh, BobId, 0, session),
                new PeerDeleteTask(true, true, m_PeerBix, m_PeerFiles, m_Secrets, null, null,
                    m_BobProxy, PurgeCh, AliceId, Timeout, session));

            Assert.False(File.Exists(cFile));
            Assert.True(partnerVersions(m_Sub, "c.txt")[0].IsRemoved);
            Assert.True(File.Exists(partnerFile(partnerVersions(m_Sub, "b.txt")[0])));
        }

        [Fact]
        public void PartnerOutOfQuotaEndsBackupWithDiskFull()
        {
            ushort session = m_Session++;
            RemoteBkupTask user = remoteBackupTask(session);
            PeerBkupTask partner = peerBackupTask(session, (p, src, bk, e, size) =>
                p == PeerBkupTask.FileProgress.Started ? PeerMsg.MsgResult.NoQuota : PeerMsg.MsgResult.Completed);
            partner.Start();
            user.Start();
            Assert.True(user.Join(Timeout * 3));
            Assert.True(partner.Join(Timeout * 3));

            Assert.Equal(ICommTx.SendFileResult.FailureDiskFull, user.LastPeerResponse);
            Assert.IsType<ZalmeliaException>(user.LastException);
            Assert.Empty(partnerVersions(m_Sub, "b.txt"));
        }

        [Fact]
        public void PartnerGoingAwayMidTransferEndsTaskWithItsError()
        {
            ushort session = m_Session++;
            RemoteBkupTask user = remoteBackupTask(session);
            PeerBkupTask partner = peerBackupTask(session, delegate (PeerBkupTask.FileProgress p, string src, string bk, Exception e, long size)
            {
                if (p == PeerBkupTask.FileProgress.Started)
                    m_Bob.Dispose();
                return PeerMsg.MsgResult.Completed;
            });
            partner.Start();
            user.Start();
            Assert.True(user.Join(Timeout * 3), "the user's task hangs");
            Assert.True(partner.Join(Timeout * 3), "the partner's task hangs");

            Assert.StartsWith("SendFile failure", user.LastException.Message);
            Assert.StartsWith("PeerBkupTask: Failed to receive file", partner.LastException.Message);
        }
    }
}
