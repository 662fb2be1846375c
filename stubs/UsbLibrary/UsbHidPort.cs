// Stand-in for UsbLibrary, the USB HID library of the foot pedal (outside code for a device).
// It has only the members TReX calls, for a machine with no pedal attached: the port registers
// and parses window messages, but no device ever arrives and no data is ever received.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace UsbLibrary
{
    public class DataRecievedEventArgs : EventArgs
    {
        public byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    public class UsbHidPort : Component
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }

        public event EventHandler OnSpecifiedDeviceArrived;
        public event EventHandler OnSpecifiedDeviceRemoved;
        public event DataRecievedEventHandler OnDataRecieved;

        public UsbHidPort(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }
        }

        /// <summary>Device notifications would be registered for this window; none come here.</summary>
        public void RegisterHandle(IntPtr handle)
        {
        }

        public void UnregisterHandle()
        {
        }

        /// <summary>No device-change message ever names the pedal on this machine.</summary>
        public void ParseMessages(ref Message m)
        {
        }
    }
}
