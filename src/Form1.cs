/*
 * Installs a printer named "PDF Cube" through WMI, then hooks up its port with a batch file, makes
 * it the default printer and quits, all while the form loads. Form1_Load calls AddPrinter with up
 * to three drivers until one succeeds. AddPrinter takes the Win32_Printer class from InitClass,
 * which uses the shared managementScope field. Only WMIHelper sets that field.
 */
using System;
using System.Management;
using System.Windows.Forms;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.IO;
using System.Diagnostics;


namespace Install_Printer
{
    public partial class Form1 : Form
    {   
        /// <summary>
        /// WMI connection scope passed to every ManagementClass that InitClass creates; WMIHelper
        /// is the only code that assigns it.
        /// </summary>
        ManagementScope managementScope = null;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The driver is tried in a fixed order: the named driver, then two Xerox PS drivers.
            // The last step retries the first driver only if no attempt succeeded.
            bool added = this.AddPrinter("PDF Cube", "PDF Cube", "File:", false); 
            if (!added)
            {
                try 
                {
                    added = this.AddPrinter("PDF Cube", "Xerox Phaser 6120 PS", "File:", false); 
                    if (!added)
                    {
                        try
                        {
                            added = this.AddPrinter("PDF Cube", "Xerox Phaser 1235 PS", "File:", false); 
                        }
                        catch 
                        {
                        }
                    }
                }
                catch
                {
                }
                if (!added)
                {
                    try
                    {
                        added = this.AddPrinter("PDF Cube", "PDF Cube", "File:", false);
                    }
                    catch { }
                }
            }

            // The batch file is looked up in the executable's own folder. Process.Start returns
            // without waiting, so the script may still be running during the next two steps.
            Process.Start(Path.GetDirectoryName(Application.ExecutablePath) + "\\Attach Port.bat");

            // Runs whether or not any AddPrinter call returned true.
            Form1.SetDefaultPrinter("PDF Cube");

            // Closing here means the form never stays open; the whole program is this one load
            // sequence.
            Application.Exit();

        }

        /// <summary>
        /// Late-bound COM call through the WScript.Network ProgID. Any failure, such as an unknown
        /// printer name, is swallowed, so the caller gets no sign of it.
        /// </summary>
        public static void SetDefaultPrinter(string name)
        {
            try
            {
                Type t = Type.GetTypeFromProgID("WScript.Network");
                object net = Activator.CreateInstance(t);
                t.InvokeMember("SetDefaultPrinter", BindingFlags.InvokeMethod, null, net, new object[] { name });
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Returns true only when Put finishes without throwing. Every exception, including the
        /// wrapped one from InitClass, ends up as false.
        /// </summary>
        public bool AddPrinter(string printerName, string printerDriver, string portName, bool sharedPrinter)
        {
            SecurityPermission p = new SecurityPermission(PermissionState.Unrestricted);
            p.Assert();

            bool added = false;
            try
            {
                //Win32_Printer WMI class to create printer 
                ManagementClass managementClass = InitClass("Win32_Printer");

                //ManagementObject reference to empty properties 
                ManagementObject managementObject = managementClass.CreateInstance();


                // The port name is made to end in a colon, so "COM1" becomes "COM1:" and "File:"
                // is kept as it is. A null or empty port falls back to "LPT1:".
                if (portName != null && portName.Length > 0)
                {
                    if (portName[portName.Length - 1] != ':')
                        managementObject["PortName"] = portName + ":";
                    else managementObject["PortName"] = portName;
                }
                else managementObject["PortName"] = "LPT1:";

                managementObject["DriverName"] = printerDriver;
                managementObject["DeviceID"] = printerName;

                // share the printer under its own name
                if (sharedPrinter)
                {
                    managementObject["Shared"] = sharedPrinter;
                    managementObject["ShareName"] = printerName;
                }

                PutOptions putOptions = new PutOptions();
                // UpdateOrCreate updates a printer that already has this DeviceID instead of
                // failing, so running the installer again can still return true.
                putOptions.Type = PutType.UpdateOrCreate;
                managementObject.Put(putOptions);

                added = true;
            }
            catch (Exception)
            {

            }

            return added;
        }

        /// <summary>
        /// If the server, user or password is null or empty, the scope is the local root\cimv2 with
        /// no credentials. Otherwise it is remote: for server "PRN01" the path is
        /// \\PRN01\root\cimv2.
        /// </summary>
        public void WMIHelper(string serverName, string adminUser, string adminUserPassword)
        {
            try
            {
                ConnectionOptions connectionOptions = new ConnectionOptions();

                string path;
                if (string.IsNullOrEmpty(serverName) || string.IsNullOrEmpty(adminUser) || string.IsNullOrEmpty(adminUserPassword)
                    || adminUserPassword.Length == 0)
                {
                    path = "root\\cimv2";
                }
                else
                {
                    connectionOptions.Username = adminUser;
                    connectionOptions.Password = adminUserPassword;
                    path = string.Format("\\\\{0}\\root\\cimv2", serverName);
                }

                this.managementScope = new ManagementScope(path, connectionOptions);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any failure to build the class is rethrown as a plain Exception whose message is
        /// prefixed with "WMI exception: ", so the original exception type is lost.
        /// </summary>
        private ManagementClass InitClass(string className)
        {
            ManagementPath managementpath = new ManagementPath(className);
            try
            {
                return new ManagementClass(this.managementScope, managementpath, null);
            }

            catch (Exception ex)
            {
                throw new Exception(string.Format("WMI exception: {0}", ex.Message));
            }
        }
    }
}
