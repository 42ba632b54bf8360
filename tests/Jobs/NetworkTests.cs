// J47 multiplayer session (network_controler, network_menu_controler, network_debugger) and J48 remote players and vehicles.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts from LoadWorld, directly or through RemoteAvatar, so menu, player and pers are
/// set before any message reaches the world menu; every menu action is followed by Engine.Step so
/// that its effects are in place before the asserts.
/// </summary>
public class NetworkTests : NetworkScene {
	/// <summary>
	/// Resolves a slash path under the world menu and takes its UILabel; it assumes the path exists
	/// and carries a label, which WorldMenu builds for ipLabel and ErrorPanel/Info.
	/// </summary>
	UILabel Label (string path) { return menu.transform.Find(path).GetComponent<UILabel>(); }
	/// <summary>
	/// Finds spawned avatars by the tag Avatar() gives them; the tests expect one spawn to show up
	/// as exactly one result, so the prefab itself is not counted.
	/// </summary>
	static GameObject[] Avatars () { return GameObject.FindGameObjectsWithTag("other_player"); }

	[Fact]
	public void HostingSpawnsMyAvatarListsMyAddressesAndDisconnectReturnsToSinglePlay () {
		LoadWorld();
		GameObject old_car = new GameObject("old_car_0");
		// A vehicle already in the single-player world, with one body; starting a session must
		// destroy it, and the join test checks that a failed join leaves it alone.
		pers.vehicle_list.Add(new Vehicle { bodie_list = new[] { new Bodie { bodie = old_car.transform } } });

		// SendMessage reaches only the components on the menu object itself; the step lets the
		// started server spawn my avatar.
		menu.SendMessage("StartServer"); // the network panel's host button
		Engine.Step();
		Assert.True(Network.isServer);
		// The port and the password checked here are the ones the join test later expects a client
		// to use.
		Assert.Equal(14808, NetworkHost.listenPort);
		Assert.Equal(99999, NetworkHost.maxConnections);
		Assert.Equal("HomebrewV12", Network.incomingPassword);
		GameObject me = Assert.Single(Avatars());
		Assert.True(me.networkView.isMine);
		Assert.Equal(me.transform, pers.network_tasja);
		// My avatar's view observes the local Player's rigidbody, so it is the walking player's
		// movement that gets streamed.
		Assert.Equal(player.rigidbody, me.networkView.observed);
		Assert.Equal("island", me.GetComponent<other_player_controler>().level_name);
		// A destroyed Unity object compares equal to null through Unity's overloaded operator even
		// though the C# reference is still alive, so Assert.Null would not work here.
		Assert.True(old_car == null); // vehicles cleared, and every other peer told to destroy them
		// The RPC target is recorded as an object and is cast back to RPCMode; the first argument
		// is the destroyed body's object name.
		Assert.Contains(NetworkHost.sent, s => s.name == "ReceiveDestroyBodie" && (RPCMode)s.target == RPCMode.Others && (string)s.args[0] == "old_car_0");
		// Reads network_debugger's private log by reflection; renaming that field makes GetField
		// return null, and the GetValue call then throws.
		List<string> debug_log = (List<string>)typeof(network_debugger).GetField("log", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pers.GetComponent<network_debugger>());
		Assert.Contains(me.networkView.viewID + " got networkInstantiate :isonwer", debug_log);

		// the server panel lists this machine's IPv4 addresses, read from its own interfaces
		Assert.True(menu.transform.Find("NetworkPanel/DirectIPServer").gameObject.activeSelf);
		// The label joins the addresses with " or "; splitting on exactly that separator gives one
		// address per entry.
		string[] ips = Label("NetworkPanel/DirectIPServer/ipLabel").text.Split(new[] { " or " }, System.StringSplitOptions.None);
		Assert.Contains("127.0.0.1", ips);
		// IPAddress.Parse throws on anything that is not an address, so each entry must be a
		// well-formed IPv4 address.
		Assert.All(ips, ip => Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(ip).AddressFamily));

		menu.SendMessage("DisconnectFromServer");
		Engine.Step();
		Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
		Assert.Empty(Avatars());
		Assert.True(menu.transform.Find("NetworkPanel/DirectIPConnect").gameObject.activeSelf);
		Assert.False(menu.transform.Find("NetworkPanel/DirectIPServer").gameObject.activeSelf);
		// Scans the whole engine log, so an error logged at any point in the test fails it.
		NoErrors();
	}

	[Fact]
	public void JoiningATypedAddressReachesOnlyAServedSessionOfThisVersionAndDisconnectReturnsToSinglePlay () {
		LoadWorld();
		GameObject old_car = new GameObject("old_car_0");
		pers.vehicle_list.Add(new Vehicle { bodie_list = new[] { new Bodie { bodie = old_car.transform } } });
		// Selecting the field makes the typed keys go into it; the step lets the input take them.
		menu.transform.Find("NetworkPanel/DirectIPConnect/Input").GetComponent<UIInput>().selected = true;
		Engine.TypeText("192.168.1.20");
		Engine.Step();

		// With play_online set to any other value, neither hosting nor joining is attempted: no
		// port is opened and no address is recorded.
		pers.play_online = "nowp";
		menu.SendMessage("StartServer");
		menu.SendMessage("ConnectToLanServer");
		Engine.Step();
		Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
		Assert.Equal(0, NetworkHost.listenPort);
		Assert.Null(NetworkHost.connectAddress);

		pers.play_online = "playonline";
		// Nothing serves the address yet, so the join fails and the error panel shows it.
		menu.SendMessage("ConnectToLanServer"); // nobody serves that address
		Engine.Step();
		Assert.Equal("192.168.1.20", NetworkHost.connectAddress);
		Assert.Equal(14808, NetworkHost.connectPort);
		Assert.Equal("HomebrewV12", NetworkHost.connectPassword);
		Assert.Equal("Connection failed.", Label("ErrorPanel/Info").text);

		// The password differs, so the server refuses the join; no avatar spawns and the old
		// vehicle survives, because vehicles are cleared only once a session starts.
		NetworkHost.Serve("192.168.1.20", 14808, "HomebrewV11"); // another version of the game serves there
		menu.SendMessage("ConnectToLanServer");
		Engine.Step();
		Assert.Equal("Incompatible version.", Label("ErrorPanel/Info").text);
		Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
		Assert.Empty(Avatars());
		Assert.True(old_car != null);

		NetworkHost.Serve("192.168.1.20", 14808, "HomebrewV12");
		menu.SendMessage("ConnectToLanServer");
		Engine.Step();
		Assert.True(Network.isClient);
		// The only connection is the server, which must differ from my own NetworkPlayer.
		Assert.NotEqual(Assert.Single(Network.connections), Network.player); // the server, and me as another player
		GameObject me = Assert.Single(Avatars());
		Assert.True(me.networkView.isMine);
		// The same instance the server received, not a second copy.
		Assert.Same(me.transform, Assert.Single(NetworkHost.instantiated)); // the server receives my avatar
		Assert.Equal(me.transform, pers.network_tasja);
		Assert.True(old_car == null);
		Assert.Contains(NetworkHost.sent, s => s.name == "ReceiveDestroyBodie" && (RPCMode)s.target == RPCMode.Others);
		Assert.True(menu.transform.Find("NetworkPanel/DirectIPConnected").gameObject.activeSelf);
		Assert.False(menu.transform.Find("NetworkPanel/DirectIPConnect").gameObject.activeSelf);

		menu.SendMessage("DisconnectFromServer");
		Engine.Step();
		Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
		Assert.Empty(Avatars());
		Assert.True(menu.transform.Find("NetworkPanel/DirectIPConnect").gameObject.activeSelf);
		Assert.False(menu.transform.Find("NetworkPanel/DirectIPConnected").gameObject.activeSelf);
		// The log line must match exactly, including its spelling.
		Assert.Contains("succesfully disconnected", Engine.log);
		NoErrors();
	}

	// Another player joins this server and its avatar arrives.
	GameObject RemoteAvatar (out NetworkPlayer other) {
		// Each call reloads the world and hosts again, so a test that uses it needs no LoadWorld
		// of its own.
		LoadWorld();
		menu.SendMessage("StartServer");
		Engine.Step();
		other = NetworkHost.ConnectPlayer();
		// The prefab is passed as a Transform, so the clone comes back as a Transform; it is owned
		// by the simulated peer and not by this machine.
		return ((Transform)NetworkHost.Instantiate(avatar_prefab, new Vector3(5, 0, 0), Quaternion.identity, other)).gameObject;
	}

	[Fact]
	public void ARemoteAvatarTurnsHidesInAnotherLevelAndSitsInASeat () {
		NetworkPlayer other;
		GameObject them = RemoteAvatar(out other);
		other_player_controler op = them.GetComponent<other_player_controler>();
		NetworkView view = them.networkView;
		waypoint_drawer marker = them.GetComponentInChildren<waypoint_drawer>();
		Assert.False(view.isMine);
		// A remote avatar's view observes its own rigidbody, where the owner's movement arrives.
		Assert.Equal(them.rigidbody, view.observed);

		// my own avatar streams my pivot's yaw; theirs turns to the yaw they send
		player.transform.GetChild(0).localEulerAngles = new Vector3(0, 30, 0);
		// The yaw is passed as a float to match the RPC's parameter; 0.3 s lets the body turn, and
		// the assert allows one decimal place.
		NetworkHost.SendRPC(view, other, "SetPL", 90f);
		Engine.Run(0.3f);
		Assert.Equal(90f, op.body.localEulerAngles.y, 1);
		Assert.Contains(NetworkHost.sent, s => s.name == "SetPL" && s.view.isMine && (float)s.args[0] == 30f);

		// Any level name other than the loaded "island" hides the avatar at once, with no step
		// needed.
		NetworkHost.SendRPC(view, other, "ReceiveLevelName", "orkshop_hangar");
		Assert.True(op.hidden);
		Assert.False(them.collider.enabled);
		Assert.False(op.body.gameObject.activeSelf);
		Assert.False(marker.enabled);
		NetworkHost.SendRPC(view, other, "ReceiveLevelName", "island");
		Assert.True(op.body.gameObject.activeSelf && marker.enabled && them.collider.enabled);

		GameObject car = new GameObject("car_0");
		Transform seat_cam = Child(car, "seat_cam").transform;
		// The seat is named by its path from the vehicle root, so the root's name must match it.
		NetworkHost.SendRPC(view, other, "ReceiveEnterSeat", "car_0/seat_cam");
		Engine.Step();
		Assert.Equal(seat_cam, them.transform.parent);
		// Seated, the avatar hangs 1.6 below the seat camera, its rigidbody turns kinematic and
		// its collider is off; leaving the seat restores all of these.
		Assert.Equal(new Vector3(0, -1.6f, 0), them.transform.localPosition);
		Assert.True(op.seated_body.gameObject.activeSelf && !op.standing_body.gameObject.activeSelf);
		Assert.True(them.rigidbody.isKinematic && !them.collider.enabled);
		NetworkHost.SendRPC(view, other, "ReceiveLeaveSeat");
		Assert.Null(them.transform.parent);
		Assert.True(op.standing_body.gameObject.activeSelf && them.collider.enabled && !them.rigidbody.isKinematic);

		// After the peer leaves, its avatar must be destroyed within one step.
		NetworkHost.DisconnectPlayer(other); // the server cleans up after a player who leaves
		Engine.Step();
		Assert.True(them == null);
		NoErrors();
	}

	// A state as the owner's rigidbody_network_smoother writes it: position, velocity, rotation, its clock.
	static BitStream State (float x, float time) {
		BitStream s = new BitStream();
		Vector3 p = new Vector3(x, 0, 0), v = new Vector3(25, 0, 0);
		Quaternion r = Quaternion.identity;
		// The order of Serialize calls (position, velocity, rotation, time) is the order the
		// smoother reads; velocity is always 25 along x.
		s.Serialize(ref p); s.Serialize(ref v); s.Serialize(ref r); s.Serialize(ref time);
		return s;
	}

	[Fact]
	public void ABodyHandedToAnotherPlayerMovesBetweenItsSerializedStates () {
		NetworkPlayer other;
		GameObject them = RemoteAvatar(out other);
		GameObject car = new GameObject("car_0", typeof(Rigidbody));
		// An ID owned by the peer; the RPC gives the named car a NetworkView with it, a
		// viewID_viewer, and a smoother as the observed component.
		NetworkViewID id = NetworkHost.AllocateViewID(other);
		NetworkHost.SendRPC(them.networkView, other, "ReceiveBodieOwnership", "car_0", id);
		Assert.Equal(id, car.networkView.viewID);
		Assert.NotNull(car.GetComponent<viewID_viewer>());
		Assert.Equal(car.GetComponent<rigidbody_network_smoother>(), car.networkView.observed);
		Engine.Step();

		// Six states, x = 0 to 5, stamped 10.00, 10.04 to 10.20, each delivered at its own
		// timestamp.
		for (int i = 0; i < 6; i++) NetworkHost.DeliverState(car.networkView, State(i, 10f + 0.04f * i), other, 10f + 0.04f * i);
		Engine.RunFrames(10);
		Assert.True(car.rigidbody.isKinematic);
		// The newest state is x = 5; a position between 2.5 and 4.5 shows interpolation a few
		// samples behind it and no extrapolation past it.
		Assert.InRange(car.transform.position.x, 2.5f, 4.5f); // between the states, a few samples behind the newest
		Assert.Equal(0f, car.transform.position.y);
		NoErrors();
	}

	[Fact]
	public void AVehicleSpawnedInAnotherLevelIsHidden () {
		NetworkPlayer other;
		RemoteAvatar(out other);
		GameObject prefab = Engine.Prefab("empty_bodie");
		prefab.AddComponent<NetworkView>(); prefab.AddComponent<Rigidbody>(); prefab.AddComponent<BoxCollider>();
		prefab.AddComponent<network_vehicle_level_hider>();
		Child(prefab, "mesh", typeof(MeshRenderer));
		GameObject car = (GameObject)NetworkHost.Instantiate(prefab, Vector3.zero, Quaternion.identity, other);
		// Sent before the level RPC, as in play; the hider may rely on it.
		car.SendMessage("FinishedSpawn"); // as game_controler does once a vehicle is spawned

		NetworkHost.SendRPC(car.networkView, other, "ReceiveLevelName", "orkshop_hangar");
		Assert.False(car.GetComponentInChildren<MeshRenderer>().enabled);
		Assert.False(car.collider.enabled);
		// A hidden vehicle is also frozen in place, not only made invisible and non-colliding.
		Assert.Equal(RigidbodyConstraints.FreezeAll, car.rigidbody.constraints);
		NoErrors();
	}
}
