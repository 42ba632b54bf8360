/*
 * Shows one of three direct IP panels (server, connected client or connect form) to match the
 * current network state. It labels the server panel with this machine's IPv4 addresses. Connect,
 * disconnect and server start events, and Play(true), all run the update after the frame ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

public class network_menu_controler : MonoBehaviour {
	void Start () {
		// All three panels share the same spot, so only their active state tells them apart.
		transform.Find("DirectIPServer").localPosition = Vector3.zero;
		transform.Find("DirectIPConnected").localPosition = Vector3.zero;
		transform.Find("DirectIPConnect").localPosition = Vector3.zero;
	}
	
	void OnConnectedToServer() {
		Play(true);
	}
	
	void OnDisconnectedFromServer() {
		Play(true);
	}
	
	void OnServerInitialized() {
		Play(true);
	}
	
	/// <summary>
	/// Play(false) does nothing.
	/// </summary>
	public void Play(bool way) {
		if (way) {
			StartCoroutine(UpdateMenu());
		}
	}
	
	private IEnumerator UpdateMenu() {
		yield return new WaitForEndOfFrame();
		// Server is checked first, so a host sees the server panel.
		if (Network.isServer) {
			transform.Find("DirectIPServer").gameObject.SetActive(true);
			transform.Find("DirectIPConnected").gameObject.SetActive(false);
			transform.Find("DirectIPConnect").gameObject.SetActive(false);
			
			transform.Find("DirectIPServer/ipLabel").GetComponent<UILabel>().text = GetLocalIp();
		}
		else if (Network.isClient) {
			transform.Find("DirectIPConnected").gameObject.SetActive(true);
			transform.Find("DirectIPServer").gameObject.SetActive(false);
			transform.Find("DirectIPConnect").gameObject.SetActive(false);
		}
		else {
			transform.Find("DirectIPConnect").gameObject.SetActive(true);
			transform.Find("DirectIPConnected").gameObject.SetActive(false);
			transform.Find("DirectIPServer").gameObject.SetActive(false);
		}
	}
	
	private string GetLocalIpOld() {
        IPHostEntry host;
        string localIP = "";
        host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (IPAddress ip in host.AddressList)
        {
            if (ip.AddressFamily.ToString() == "InterNetwork")
            {
                localIP = ip.ToString();
                break;
            }
        }
        return localIP;
    }
	
	//platform agnostic local ip scan
	private string GetLocalIp() {
		string ips = string.Empty; 
		// Collects every IPv4 unicast address of every interface, joined by " or ", so addresses A
		// and B give "A or B".
		foreach (System.Net.NetworkInformation.NetworkInterface netInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()) { 
			foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addrInfo in netInterface.GetIPProperties().UnicastAddresses) { 
				if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork) {
					ips += addrInfo.Address.ToString() + " or ";
				}
			} 
		} 
		// Removes the trailing " or " after the last address.
		ips = ips.Remove(ips.Length - 4);
		return ips; 
	}
}
