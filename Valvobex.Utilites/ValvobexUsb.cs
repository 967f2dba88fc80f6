/*
 * Lists serial port names with a space inserted after the third character, preferring a WMI query
 * of MSSerial_PortName and falling back to the SerialPort name list when that query throws.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;

namespace Valvobex.Utilites
{
    [CLSCompliant(true)]
    public class ValvobexUtilties
    {
        public ValvobexUtilties() { }

        public static List<string> GetComPorts()
        {
            List<string> ports = new List<string>();
            // Each name gets a space at index 3, so "COM3" becomes "COM 3".
            foreach (String s in SerialPort.GetPortNames())
                ports.Add(s.Insert(3, " "));
            return ports;
        }

        public static List<string> GetUsbPortsWMI()
        {
            // If WMI fails use GetComPorts()
            List<string> availablePorts = new List<string>();

            try
            {
                using (ManagementObjectSearcher deviceList = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSSerial_PortName"))
                using (ManagementObjectCollection queryObjects = deviceList.Get())
                {
                    // Each management object is disposed right after its PortName is read.
                    foreach (ManagementObject queryObject in queryObjects)
                        using (queryObject)
                            availablePorts.Add(queryObject["PortName"].ToString().Insert(3, " "));

                    return availablePorts;
                }
            }
            catch (Exception)
            {
                // Any exception, even one thrown partway through the loop, discards the names
                // already gathered and returns the SerialPort list instead.
                availablePorts = GetComPorts();
                return availablePorts;
            }
        }
    }
}
