/*
 * Runs a FileOperation with block-level copy over a target file that already exists, then reads
 * the target's bytes back: once for a target that differs from the source and once for one that
 * matches it. The static constructor serves BlockLevelCopyObject over a loopback TcpChannel once
 * for the whole process, and each RunJob call points the job at that host and Port. Each test
 * instance writes into its own temporary folder, and Dispose removes that folder with everything
 * in it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using BlockCopyRemotableObjects;
using MelneRia;
using VelveVio.Common;
using VelveVio.DAL;
using Xunit;

namespace VelveVio.Tests
{
    // Jobs with block-level copy on, against the agent served in this process on 127.0.0.1 the way stubs/BlockCopyAgent serves it.
    public class BlockCopyTests : IDisposable
    {
        const int Port = 8017;
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioBlock" + Guid.NewGuid().ToString("N"));

        static BlockCopyTests()
        {
            // This sits in a static constructor because registering a second tcp channel on the
            // same port in one process throws. It runs once, however many tests execute.
            ChannelServices.RegisterChannel(new TcpChannel(new Hashtable { { "port", Port }, { "bindTo", "127.0.0.1" } }, null, null), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(BlockLevelCopyObject), "BlockLevelCopyObject", WellKnownObjectMode.Singleton);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        // Copies source over an existing target holding the given bytes; answers the job and the target's bytes after it.
        FileOperation RunJob(byte[] source, byte[] target, out byte[] result)
        {
            // Source and target hold the same file name, so the job finds an existing target to
            // bring up to date rather than a new file to create.
            string src = Path.Combine(_folder, "src"), dst = Path.Combine(_folder, "dst");
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(dst);
            File.WriteAllBytes(Path.Combine(src, "data.bin"), source);
            File.WriteAllBytes(Path.Combine(dst, "data.bin"), target);
            Logger log = new Logger("BlockCopyTests", Path.Combine(_folder, "job.log"), false, 0, true, true);
            FileOperation job = new FileOperation(log, 1, src, dst, "", "", "", "", "/COPYALL", "/USEBLOCKLEVELCOPY", 1, "", "", "", "", "", "",
                Enums.TaskExecutionWay.Manually, "127.0.0.1", Port, 4, false, false, false, "BlockCopyTests", _folder);
            // The target is read as soon as this call returns, so the test relies on the copy
            // being complete by then.
            job.CopyAllfilesofDirectory();
            result = File.ReadAllBytes(Path.Combine(dst, "data.bin"));
            return job;
        }

        static byte[] Data()
        {
            byte[] data = new byte[65536];
            // A fixed seed gives the same 65536 bytes on every call.
            new Random(1).NextBytes(data);
            return data;
        }

        [Fact]
        public void ChangedFileIsBroughtUpToDateThroughTheAgent()
        {
            byte[] source = Data(), result;
            // The target keeps bytes 0-9999, gains 100 zero bytes, keeps 10000-49999, drops
            // 50000-50499, keeps 50500 to the end and gains 3000 trailing zeros:
            // 10000+100+40000+15036+3000 = 68136 bytes. Flipping target[30000], which holds source
            // byte 29900, adds an in-place change.
            byte[] target = source.Take(10000).Concat(new byte[100]).Concat(source.Skip(10000).Take(40000)).Concat(source.Skip(50500)).Concat(new byte[3000]).ToArray();
            target[30000] ^= 0xFF;
            RunJob(source, target, out result);
            Assert.Equal(source, result);
        }

        [Fact]
        public void UnchangedFileSendsNoBlock()
        {
            byte[] source = Data(), result;
            FileOperation job = RunJob(source, source, out result);
            // With identical files, every one of the 65536 bytes is counted as saved.
            Assert.Equal(source.Length, job.FileCopyArgument.totalBytesSavedinBlockCopy);
            Assert.Equal(source, result);
        }
    }
}
