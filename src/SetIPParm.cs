/*
 * Changes a controller's network settings over TCP, and resolves host names to IPv4 text.
 * setIPParm shows a modal dialog. Its Set button connects to the present address and port, sends
 * the new address, subnet mask and gateway as one frame built by Class_MultChDigital.SetParm,
 * waits briefly for an answer and disconnects. getRealIP stands alone and does not use the dialog.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using BX_TCPIP_Space;
using DigitalMulCh_Dll;

namespace BX_SetIPParm_Dll_space
{
    public class BX_SetIPParm_Dll
    {
        /// <summary>
        /// Asks for the controller's present address and port and its new network settings, and
        /// sends them.
        /// </summary>
        public void setIPParm()
        {
            // The using block disposes the form once ShowDialog returns, that is, after the user
            // closes it.
            using (Form_SetIPParm form = new Form_SetIPParm())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Resolves a host name or address text to its IPv4 address. Returns 0 when resolved, -1
        /// when not.
        /// </summary>
        public int getRealIP(string strIPIn, ref string strResultIn)
        {
            if (string.IsNullOrEmpty(strIPIn))
            {
                return -1;
            }
            try
            {
                // Address text comes back without a lookup. For a name, the first IPv4 address
                // wins. A name with only IPv6 addresses, or a failed lookup, gives -1 and leaves
                // strResultIn unchanged.
                foreach (IPAddress address in Dns.GetHostAddresses(strIPIn))
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        strResultIn = address.ToString();
                        return 0;
                    }
                }
            }
            catch (SocketException)
            {
            }
            return -1;
        }
    }

    /// <summary>
    /// The network settings dialog. Set sends "c0I" with the new address, subnet mask and gateway.
    /// </summary>
    public class Form_SetIPParm : Form
    {
        TextBox txtIP = new TextBox();
        TextBox txtPort = new TextBox();
        TextBox txtNewIP = new TextBox();
        TextBox txtMask = new TextBox();
        TextBox txtGateway = new TextBox();
        Label lblStatus = new Label();

        public Form_SetIPParm()
        {
            Text = "IP settings";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Two columns: each label and its text box fill one row, and the Set button and the
            // status label share the last row.
            TableLayoutPanel panel = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            string[] strLabels = { "Present IP", "Port", "New IP", "Subnet mask", "Gateway" };
            TextBox[] txtBoxes = { txtIP, txtPort, txtNewIP, txtMask, txtGateway };
            for (int i = 0; i < txtBoxes.Length; i++)
            {
                panel.Controls.Add(new Label { Text = strLabels[i], AutoSize = true, Anchor = AnchorStyles.Left });
                txtBoxes[i].Width = 160;
                panel.Controls.Add(txtBoxes[i]);
            }
            Button btnSet = new Button { Text = "Set" };
            btnSet.Click += btnSet_Click;
            panel.Controls.Add(btnSet);
            lblStatus.AutoSize = true;
            panel.Controls.Add(lblStatus);
            Controls.Add(panel);
        }

        private void btnSet_Click(object sender, EventArgs e)
        {
            BX_TCPIP tcpIP = new BX_TCPIP();
            // connectTCP parses the port text itself, so a port that is not a number also ends
            // here with Not connected.
            if (!tcpIP.connectTCP(txtIP.Text, txtPort.Text))
            {
                lblStatus.Text = "Not connected";
                return;
            }
            string strRecv = "";
            ManualResetEvent recvEvent = new ManualResetEvent(false);
            // Runs on the link's reader thread. The event opens on the first piece to arrive, so
            // c0IOK must begin that piece or what has been appended by the time of the check.
            tcpIP.delegateRecvInfo1 = str => { strRecv += str; recvEvent.Set(); };
            tcpIP.sendData(new Class_MultChDigital().SetParm("c0", "I",
                new List<string> { txtNewIP.Text, txtMask.Text, txtGateway.Text }));
            // Blocks the dialog's thread for up to 1000 ms.
            bool bAnswered = recvEvent.WaitOne(1000) && strRecv.StartsWith("c0IOK");
            tcpIP.UnConnect();
            // The frame has been sent in both cases; only the answer decides the wording.
            lblStatus.Text = bAnswered ? "Sent, the controller answered OK" : "Sent, no answer";
        }
    }
}
