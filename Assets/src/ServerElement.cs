/*
 * One row in the server list: Configure shows the bound connection info's descriptor and
 * host:port, and the select button hands that same info to the panel to enter that server.
 */
using Nano.Client;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServerElement : InstanceView<SimboxConnectionInfo>
{
    [SerializeField]
    private ServerSelectionPanel panel;

    [SerializeField]
    private Button selectButton;

    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [SerializeField]
    private TextMeshProUGUI addressText;

    private void Awake()
    {
        selectButton.onClick.AddListener(() =>
        {
            // Reads config when clicked, so a reused row selects whatever info it currently shows.
            panel.SelectServer(config);
        });
    }

    protected override void Configure()
    {
        descriptionText.text = config.Descriptor;
        addressText.text = string.Format("{0}:{1}", config.Address, config.Port);
    }
}
