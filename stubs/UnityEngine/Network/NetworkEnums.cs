// Stand-in for the enums of Unity 4's legacy networking (peer type, RPC modes, connection errors, disconnection, state sync).
namespace UnityEngine {
	public enum NetworkPeerType { Disconnected, Server, Client, Connecting }

	public enum RPCMode { Server, Others, OthersBuffered, All, AllBuffered }

	public enum NetworkDisconnection { LostConnection, Disconnected }

	public enum NetworkStateSynchronization { Off, ReliableDeltaCompressed, Unreliable }

	public enum NetworkConnectionError {
		NoError,
		RSAPublicKeyMismatch,
		InvalidPassword,
		ConnectionFailed,
		TooManyConnectedPlayers,
		ConnectionBanned,
		AlreadyConnectedToServer,
		AlreadyConnectedToAnotherServer,
		CreateSocketOrThreadFailure,
		IncorrectParameters,
		EmptyConnectTarget,
		InternalDirectConnectFailed,
		NATTargetNotConnected,
		NATTargetConnectionLost,
		NATPunchthroughFailed
	}
}
