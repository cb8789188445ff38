/*
 * Lists servers found by a network search and enters the one a row selects. Discovery and expiry
 * events add and remove infos in a shared set, and every access to that set takes the same lock.
 * Update copies the set into the row pool each frame. Enabling the panel clears the set and starts
 * a new search, and disabling begins ending it; Unity runs Awake before the first OnEnable, so the
 * search exists by then.
 */
using System.Collections.Generic;
using Nano.Client;
using UnityEngine;
using UnityEngine.UI;

public class ServerSelectionPanel : MonoBehaviour
{
    [SerializeField]
    private Controller controller;

    [SerializeField]
    private InstancePoolSetup serversSetup;
    private InstancePool<SimboxConnectionInfo> servers;

    private SearchForConnections search;
    /// <summary>
    /// A set, so repeated discoveries of an equal info give only one row.
    /// </summary>
    private HashSet<SimboxConnectionInfo> knownServers = new HashSet<SimboxConnectionInfo>();
    private readonly object knownServersLock = new object();

    public void SelectServer(SimboxConnectionInfo info)
    {
        controller.EnterServer(info);
    }

    private void Awake()
    {
        servers = serversSetup.Finalise<SimboxConnectionInfo>(false);

        search = new SearchForConnections(0, 1000);

        search.DeviceDiscovered += OnServerDiscovered;
        search.DeviceExpired    += OnServerExpired;
    }

    private void Update()
    {
        lock (knownServersLock)
        {
            servers.SetActive(knownServers);
        }
    }

    private void OnServerDiscovered(SimboxConnectionInfo info)
    {
        lock (knownServersLock)
        {
            knownServers.Add(info);
        }
    }

    private void OnServerExpired(SimboxConnectionInfo info)
    {
        lock (knownServersLock)
        {
            knownServers.Remove(info);
        }
    }

    private void OnEnable()
    {
        lock (knownServersLock)
        {
            // Cleared first so servers from an earlier search are not listed again.
            knownServers.Clear();
        }

        search.BeginSearch();
    }

    private void OnDisable()
    {
        search.BeginEndSearch();
    }
}
