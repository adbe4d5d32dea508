/*
 * Exchanges UDP datagrams on the loopback address. Run binds localPort and sends the float 1 to
 * remotePort. It then starts a thread that reads each 8-byte datagram as two floats into sensor0
 * and sensor1. Awake sets Instance and creates the socket, so Run must follow Awake and can bind
 * that socket only once. Stop aborts the thread and closes the socket.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;

public class WiringTracker : MonoBehaviour 
{		
	public int localPort = 10001;
	public int remotePort = 12345;
	public float sensor0;
	public float sensor1;
	public bool isRunning;
	
	private Socket socket;
	private IPEndPoint local_ep;
	private IPEndPoint remote_ep;
	private Thread receiveThread;
	
	private static WiringTracker instance;
	public static WiringTracker Instance{
		get{
			return instance;
		}
	}
	
	void Awake() 
	{
		instance = this;
		socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		local_ep = new IPEndPoint (Dns.GetHostAddresses ("127.0.0.1") [0], localPort);
		remote_ep = new IPEndPoint (Dns.GetHostAddresses ("127.0.0.1") [0], remotePort);
	}
	
	public void Run()
	{
		socket.Bind (local_ep);
		// BitConverter uses the machine's byte order, so the peer must read the 4 bytes in that
		// order.
		byte[] b = System.BitConverter.GetBytes ((float)1);
		socket.SendTo (b, b.Length, SocketFlags.None, remote_ep);

		isRunning = true;
		receiveThread = new Thread (new ThreadStart (ReceiveDataThread));
		receiveThread.Start ();
	}
	
	public void Stop()
	{
		if(receiveThread != null){
			if (receiveThread.IsAlive) {
				receiveThread.Abort ();
			}
			socket.Close ();
		}
	}

	void OnApplicationQuit ()
	{
		Stop ();
	}
	
	
	void ReceiveDataThread ()
	{
		try {
			Byte[] receiveBuffer = new byte[8];
			// ReceiveFrom replaces this with each sender's address; it starts as remote_ep.
			EndPoint tempRemoteEP = remote_ep;
			MemoryStream memory = new MemoryStream (receiveBuffer);
			BinaryReader reader = new BinaryReader(memory);

			while (isRunning) {
				// Datagrams of any other length are ignored.
				if (socket.ReceiveFrom (receiveBuffer, ref tempRemoteEP) == 8) {
					memory.Position = 0;
					// One buffer is reused, so resetting Position makes each datagram decode from
					// its start. BinaryReader reads the floats little-endian.
					sensor0 = reader.ReadSingle ();
					sensor1= reader.ReadSingle ();
				}
			}
		}catch(Exception ex){
			Debug.Log("Exception: " + ex.Message);
			Debug.LogWarning("WiringTracker couldn't connect. No data available!");
		}
		finally {
			// Every exit, including Stop's abort, clears isRunning and closes the socket.
			isRunning = false;
			socket.Close ();
			// Called on this thread itself, so Abort ends the thread it runs in; the socket is
			// closed before it.
			if (receiveThread != null && receiveThread.IsAlive) {
				receiveThread.Abort ();
			}
		}		
	}	
}
