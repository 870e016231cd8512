/*
 * Main copies CIMSRSLibSTD.dll from the program's startup folder into the Bin folder of the
 * installed Microsoft Reporting Services. It finds that folder through the registry in two
 * lookups: first the Reporting Services version, then a version-specific key whose value gives a
 * base path. Any failed stage shows a warning dialog and ends the run without copying. Form1 is a
 * plain 300x300 form that Main never creates.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace CpyCIMSRsLibSTD
{
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public Form1()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // disposing is true only for an explicit Dispose call, so the designer container's
            // components are released only then, not during finalization.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            // The base class still runs on both paths to release the form's own resources.
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // 
            // Form1
            // 
            this.Size = new System.Drawing.Size(300,300);
            this.Text = "Form1";

        }
        #endregion


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
		[STAThread]
		static void Main() 
		{
		    // Reused: it holds the Version key first, then the version-specific key that holds the
		    // install path.
		    Microsoft.Win32.RegistryKey key;
		    object value;

            string appDir = Application.StartupPath;
            string csBaseDir = "";
			// Once a warning has been shown, this flag is cleared, and each later stage checks it
			// so nothing more runs.
			bool blnGo = true;
            string pathValueName = null;
			string binDir = null;

            //  get the installed RS Version
			key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Microsoft SQL Server\\Reporting Services\\Version");
			// If there is no Version subkey, the parent Reporting Services key is used instead,
			// and the Version value is read from it.
			if (key == null)
			{
				key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Microsoft SQL Server\\Reporting Services");
				if (key == null)
				{
					MessageBox.Show("Microsoft Reporting Services was not found on this machine.  If you are planning on using Microsoft Reporting Services as your report engine," + 
						"you will need to run the installer program at Program Files\\DorlaDor\\Redist\\CIMSWebRSReports\\CIMSRSLibSTD.msi " + 
						"on the machine that will be running Microsoft Reporting Services.\r\n\r\nIf you are intending to use Crystal Reports as your report engine, please disregard this message." , 
						"Installing CIMS Report Component", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					blnGo = false;
				}
			}

			if (blnGo)
			{
                //  get rs version
				value = key.GetValue("Version");
				// Only the first character is kept, so "9.00.1399.00" gives "9"; a two-digit major
				// such as "10.x" gives "1", and a missing Version gives "", both falling to the default case.
				string RSVersion = value == null ? "" : value.ToString().Substring(0,1);

				// Each known version sets which key to open, which of its values holds a path, and
				// which Bin subfolder to append to that path's parent folder.
				switch(RSVersion)
				{
						//  RS version 8 (2000)
					case "8" :
						key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server\\80\\Reporting Services");
						pathValueName = "RSConfigFilePath";
						binDir = "\\Bin\\";
						break;

						//  RS version 9 (2005)
					case "9" :
						key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Microsoft SQL Server\\MSSQL.2\\Setup");
						pathValueName= "SQLPath";
                        binDir = "\\ReportServer\\Bin\\";
						break;

					// An unrecognised version leaves key null, which leads to the not-found
					// warning below.
					default :
						key = null;
						break;
				}
				// This also catches a key that exists but lacks the path value, because
				// pathValueName is set whenever key is not null.
				if (key == null || key.GetValue(pathValueName) == null)
				{
					MessageBox.Show("Microsoft Reporting Services was not found on this machine.  If you are planning on using Microsoft Reporting Services as your report engine," + 
						"you will need to run the installer program at Program Files\\DorlaDor\\Redist\\CIMSWebRSReports\\CIMSRSLibSTD.msi " + 
						"on the machine that will be running Microsoft Reporting Services.\r\n\r\nIf you are intending to use Crystal Reports as your report engine, please disregard this message." , 
						"Installing CIMS Report Component", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					blnGo = false;
				}

				if (blnGo)
				{
					value = key.GetValue(pathValueName);
					// The last path segment is cut off and binDir is appended; for example,
					// "C:\A\B" with "\Bin\" gives "C:\A\Bin\".
					csBaseDir = value.ToString().Substring(0, value.ToString().LastIndexOf('\\')) + binDir;
				
					try
					{
						if (File.Exists(appDir + "\\CIMSRSLibSTD.dll"))
						{
							// Passing true overwrites any copy already in the target folder.
							File.Copy(appDir + "\\CIMSRsLibSTD.dll", csBaseDir + "CIMSRSLibSTD.dll", true);
						}
						else
						{
							MessageBox.Show("Missing file CIMSRSLibSTD.dll from the install directory.  " + appDir +"\\", 
								"Installing CIMS Report Component", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}
					catch(Exception)
					{
						// Any exception from the existence check or the copy ends here and shows
						// this same permissions message.
						MessageBox.Show("You don't have enough permmissions to copy the file CIMSRSLibSTD.dll to the folder.  " + 
							csBaseDir + "  You will manually need to run then CIMSRSLibSTD.msi installer using a Windows Account that has write permissions to the folder.");
					}
				}
			}
		}
	}
}
