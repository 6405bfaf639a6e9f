// Stand-in for the VelveVio block-copy remote agent, which is not part of this code: it serves
// BlockCopyRemotableObjects.BlockLevelCopyObject over a .NET Remoting TcpChannel on 127.0.0.1,
// at tcp://127.0.0.1:<port>/BlockLevelCopyObject (port: first argument, default 8000).
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using BlockCopyRemotableObjects;

static class BlockCopyAgent
{
	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8000;
		ChannelServices.RegisterChannel(new TcpChannel(new Hashtable { { "port", port }, { "bindTo", "127.0.0.1" } }, null, null), false);
		RemotingConfiguration.RegisterWellKnownServiceType(typeof(BlockLevelCopyObject), "BlockLevelCopyObject", WellKnownObjectMode.Singleton);
		Console.WriteLine("Block copy agent listening on tcp://127.0.0.1:" + port + "/BlockLevelCopyObject");
		Thread.Sleep(Timeout.Infinite);
	}
}
