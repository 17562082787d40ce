/*
 * The constructor builds a two-column grid once and makes it the content. Each show call empties
 * it and rebuilds it through addRow, which puts a label and a value on the next free row, so rows
 * appear in call order. Whether ipAddr is set decides both the address-or-interface row and the
 * network rows.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LorvedorTofApiExt;
using LorvedorTofApiExt.Classes;

namespace Lorvedor.PluginFramework.UserControls
{
    /// <summary>
    /// Shows a device's identity and connection data as label/value rows, then the caller's extra
    /// rows. The compact form (detailed false) shows the identity and the address only.
    /// </summary>
    public class DeviceInfoControl : UserControl
    {
        private readonly bool detailed_;
        private readonly Grid grid_ = new Grid();

        public DeviceInfoControl(bool detailed)
        {
            detailed_ = detailed;
            // Labels size to the widest one; the second column takes the remaining width, where
            // values wrap.
            grid_.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid_.ColumnDefinitions.Add(new ColumnDefinition());
            Content = grid_;
        }

        /// <summary>
        /// Replaces the rows. additional holds label/value pairs in turn (label at even index).
        /// </summary>
        public void show(DeviceInfo deviceInfo, List<string> additional)
        {
            // Row definitions must go too: addRow takes their count as the new row index.
            grid_.Children.Clear();
            grid_.RowDefinitions.Clear();
            // Zero-padded: deviceType 0x31EE gives "0x31ee", and sequentialNr 42 gives pon
            // followed by "-000042".
            addRow("Device type", "0x" + deviceInfo.deviceType.ToString("x4"));
            addRow("Serial number", deviceInfo.pon + "-" + deviceInfo.sequentialNr.ToString("D6"));
            if (deviceInfo.ipAddr != null)
                addRow("IP address", deviceInfo.ipAddr.ToString());
            else
                addRow("Interface", LorvedorTofApi.getName(deviceInfo.interfaceType));
            if (detailed_)
            {
                if (deviceInfo.firmwareVersion != null)
                    addRow("Firmware", "v" + deviceInfo.firmwareVersion);
                if (deviceInfo.ipAddr != null)
                {
                    addRow("UDP data", deviceInfo.udpDataIpAddr + ":" + deviceInfo.udpDataPort);
                    addRow("UDP control port", deviceInfo.udpControlPort.ToString());
                    addRow("TCP control port", deviceInfo.tcpControlPort.ToString());
                }
            }
            if (additional != null)
            {
                // Stops when a label has no value after it, so 5 entries give rows from (0,1) and
                // (2,3) and drop entry 4.
                for (int i = 0; i + 1 < additional.Count; i += 2)
                    addRow(additional[i], additional[i + 1]);
            }
        }

        private void addRow(string label, string value)
        {
            int row = grid_.RowDefinitions.Count;
            grid_.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            var labelBlock = new TextBlock() { Text = label + ":", Margin = new Thickness(0, 1, 10, 1), FontWeight = FontWeights.SemiBold };
            // A borderless read-only TextBox instead of a TextBlock lets the value be selected and
            // copied.
            var valueBlock = new TextBox() { Text = value, IsReadOnly = true, BorderThickness = new Thickness(0), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 1, 0, 1) };
            Grid.SetRow(labelBlock, row);
            Grid.SetRow(valueBlock, row);
            Grid.SetColumn(valueBlock, 1);
            grid_.Children.Add(labelBlock);
            grid_.Children.Add(valueBlock);
        }
    }
}
