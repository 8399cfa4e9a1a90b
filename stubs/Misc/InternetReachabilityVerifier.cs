// Stand-in for InternetReachabilityVerifier (the Asset Store reachability checker): here the
// "internet" is the game server stand-in, so the net counts as verified while a TCP connection to
// GameSparks.Core.GS.ServerAddress succeeds. Checks run on a background task, at most four a second
// (real time), while the component is alive; the first is made when it wakes.
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
	public enum Status
	{
		Offline,
		PendingVerification,
		Error,
		Mismatch,
		NetVerified
	}

	private const int CheckIntervalMs = 250;
	private const int ConnectTimeoutMs = 5000;

	private static InternetReachabilityVerifier instance;

	private volatile Status current = Status.PendingVerification;
	private Task checking;
	private readonly Stopwatch sinceCheck = new Stopwatch();

	/// <summary>
	/// The verifier in the scene; one is made (and kept across scenes) if there is none.
	/// </summary>
	public static InternetReachabilityVerifier Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();
			}
			return instance;
		}
	}

	public Status status
	{
		get { return current; }
	}

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		current = Check(GameSparks.Core.GS.ServerAddress);
		sinceCheck.Restart();
	}

	void Update()
	{
		if ((checking == null || checking.IsCompleted) && sinceCheck.ElapsedMilliseconds >= CheckIntervalMs)
		{
			string address = GameSparks.Core.GS.ServerAddress;
			sinceCheck.Restart();
			checking = Task.Run(() => { current = Check(address); });
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private static Status Check(string address)
	{
		int colon = address == null ? -1 : address.LastIndexOf(':');
		int port;
		if (colon <= 0 || !int.TryParse(address.Substring(colon + 1), out port))
		{
			return Status.Error;
		}
		try
		{
			using (TcpClient client = new TcpClient())
			{
				return client.ConnectAsync(address.Substring(0, colon), port).Wait(ConnectTimeoutMs) ? Status.NetVerified : Status.Offline;
			}
		}
		catch (Exception)
		{
			return Status.Offline;
		}
	}
}
